/*
 * Keeps the list of the workspace's single guides in step with the rest of the app and turns user
 * commands into messenger messages. Initialize registers the commands and the search event,
 * subscribes to article, single and workspace messages, and starts a timer that refreshes the
 * relative times. The list is loaded from CoreGlobal.Workspace.Singles on the first navigation and
 * again whenever a workspace opens. Add, delete and flush messages then patch the existing
 * collection on the dispatcher. Move and copy open a ManualBrowseDialog whose callback checks that
 * a chapter was chosen and publishes the matching message.
 */
using System;
using Se7enRedLines;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Core.UI;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;
using BelreVia.Metro.Dialogs.ManualBrowse;
using Se7enRedLines.UI;
using Se7enRedLines.UI.MVVM;
using BelreVia.Metro.Dialogs;

namespace BelreVia.Metro.WorkspacePages
{
    public class WorkspaceSingleArticlesPageViewModel : PageViewModel
    {
        private WorkspaceArticleViewModel _selected;
        private string _search;

        /// <summary>
        /// RefreshArticles replaces this collection as a whole, and Set notifies the bindings of
        /// the new instance.
        /// </summary>
        private ObservableCollection<WorkspaceArticleViewModel> _articles;

        public WorkspaceArticleViewModel Selected
        {
            get { return _selected; }
            set { Set("Selected", ref _selected, value); }
        }

        public string Search
        {
            get { return _search; }
            set { Set("Search", ref _search, value); }
        }

        public ObservableCollection<WorkspaceArticleViewModel> Articles
        {
            get { return _articles; }
            set { Set("Articles", ref _articles, value); }
        }

        protected override void Initialize()
        {
            // The messenger is resolved before the subscriptions that use it, and the command
            // names are the constants declared below.
            base.Initialize();

            Articles = new ObservableCollection<WorkspaceArticleViewModel>();
            _messenger = PDRuntimeContext.Current.IoC.Resolve<IMessenger>();

            _messenger.Subscribe<UserActionMsg.OnArticleFlushedMessage>(this, OnArticleFlushed);

            _messenger.Subscribe<UIMsg.OnSingleAddedMessage>(this, OnSingleAdded);
            _messenger.Subscribe<UIMsg.OnSingleDeletedMessage>(this, OnSingleDeleted);

            this.AddCommand(CommandArticleNew, DoNewArticle);
            this.AddCommand(CommandArticleImport, DoImportArticle);

            this.AddCommand<WorkspaceArticleViewModel>(CommandArticleDelete, DoDeleteArticle);
            this.AddCommand<WorkspaceArticleViewModel>(CommandArticleRename, DoRenameArticle);
            this.AddCommand<WorkspaceArticleViewModel>(CommandArticleOpen, DoOpenArticle);

            this.AddCommand<WorkspaceArticleViewModel>(CommandArticleClone, DoArticleClone);
            this.AddCommand<WorkspaceArticleViewModel>(CommandArticleMove, DoArticleMove);
            this.AddCommand<WorkspaceArticleViewModel>(CommandArticleCopy, DoArticleCopyTo);

            this.AddCommand(CommandArticleOpenDialog, DoOpenArticleDialog);

            this.AddEvent(EventSearchChanged, OnFilterChanged);

            // The interval is TimeSpan.FromSeconds(30).TotalMilliseconds, which is 30000 ms; the
            // timer repeats because AutoReset defaults to true.
            _timer = new System.Timers.Timer(TimeSpan.FromSeconds(30).TotalMilliseconds);

            _timer.Elapsed += (sender, args) =>
            {
                // Each tick asks every article to recompute its displayed time.
                if (Articles != null)
                    Articles.ForEach(a => a.RefreshTime());
            };

            _timer.Start();

            _messenger.Subscribe<UIMsg.WorkspaceOpenedMessage>(this, OnWorkspaceOpened);
        }
        /// <summary>
        /// These commands only publish a message, and whatever subscribes to it does the work.
        /// </summary>
        private void DoOpenArticleDialog()
        {
            _messenger.Publish(new UserActionMsg.ArticleOpenDialogMessage());
        }

        private void DoImportArticle()
        {
            _messenger.Publish(new UserActionMsg.ImportArticleAsSingleMessage());
        }

        /// <summary>
        /// Opening a workspace rebuilds the whole list from the new workspace's singles.
        /// </summary>
        private void OnWorkspaceOpened(UIMsg.WorkspaceOpenedMessage e)
        {
            RefreshArticles();
        }

        internal const string CommandArticleNew = "article.new";
        internal const string CommandArticleImport = "article.import";

        internal const string CommandArticleDelete = "article.delete";
        internal const string CommandArticleClone = "article.clone";
        internal const string CommandArticleMove = "article.move";
        internal const string CommandArticleCopy = "article.copy";
        internal const string CommandArticleOpen = "article.open";
        internal const string CommandArticleOpenDialog = "article.opendialog";
        internal const string CommandArticleRename = "article.rename";

        internal const string EventSearchChanged = "search.changed";

        private System.Timers.Timer _timer;

        /// <summary>
        /// Set after the first OnNavigatedTo, so later visits keep the existing collection, which
        /// the message handlers keep current.
        /// </summary>
        private bool _navigated;


        private IMessenger _messenger;


        #region Filtering

        private void OnFilterChanged()
        {
            RefreshCollectionView();
        }

        /// <summary>
        /// The page's listbox view is reached by casting Page, and Refresh re-evaluates whatever
        /// filter and sort the view applies. Dispatcher.Invoke lets the messenger handlers call
        /// this from any thread.
        /// </summary>
        private void RefreshCollectionView()
        {
            Dispatcher.Invoke(new Action(() => ((WorkspaceSingleArticlesPage)Page).listbox.GetCollectionView().Refresh()));
        }

        #endregion

        #region Events

        /// <summary>
        /// The article is matched by OriginalFilePath, and only its title and modified time are
        /// copied over; a flush for a path not in the list is ignored.
        /// </summary>
        private void OnArticleFlushed(UserActionMsg.OnArticleFlushedMessage e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                var vm = Articles.FirstOrDefault(a => a.OriginalFilePath == e.Article.OriginalFilePath);
                if (vm != null)
                {

                    vm.Title = e.Article.Title;
                    vm.ModifiedAt = e.Article.Metadata.ModifiedAt;
                    RefreshCollectionView();
                }

            }));
        }

        #endregion

        #region Single: Clone, Move, Copy

        private void DoArticleClone(WorkspaceArticleViewModel article)
        {
            _messenger.Publish(new UserActionMsg.WorkspaceCloneSingleMessage(article.OriginalFilePath));
        }

        /// <summary>
        /// Unlike copy, the dialog is opened with OnlyWithChapter false. CheckMoveTo still accepts
        /// only chapter nodes before the callback runs.
        /// </summary>
        private void DoArticleMove(WorkspaceArticleViewModel article)
        {
            var dialog = new ManualBrowseDialog();
            dialog.ShowDialog(new ManualBrowseDialogContext(
                    "Choose the chapter where to move selected guide to:",
                    CheckMoveTo,
                    selected =>
                    {
                        return DoMoveTo(selected, article);
                    })
            { OnlyWithChapter = false });
        }

        private bool CheckMoveTo(ManualTreeItemViewModel selected)
        {
            return selected.Content is ManualChapterViewModel;
        }

        /// <summary>
        /// The manual is taken from the root of the selected tree node and the chapter from the
        /// node itself. Both feed the move message together with the article path, and the method
        /// returns true after publishing.
        /// </summary>
        private bool DoMoveTo(ManualTreeItemViewModel selected, WorkspaceArticleViewModel articleToMove)
        {
            var manual = selected.GetRootParent().Content as ManualViewModel;
            var chapter = selected.Content as ManualChapterViewModel;

            _messenger.Publish(new UserActionMsg.WorkspaceMoveSingleToManualMessage(
                    articleToMove.OriginalFilePath,
                    manual.OriginalFilePath,
                    chapter.Id));

            Dispatcher.Invoke(new Action(RefreshCollectionView));
            PDMessageBox.Info("Success!", "Guide was moved successfully.");
            return true;
        }

        private void DoArticleCopyTo(WorkspaceArticleViewModel article)
        {
            var dialog = new ManualBrowseDialog();
            dialog.ShowDialog(new ManualBrowseDialogContext(
                    "Choose chapter where to copy selected guide:",
                    CheckCopyTo,
                    selected =>
                    {
                        return DoCopyTo(selected, article);
                    })
            { OnlyWithChapter = true }
            );
        }

        private bool CheckCopyTo(ManualTreeItemViewModel selected)
        {
            return selected.Content is ManualChapterViewModel;
        }

        /// <summary>
        /// Mirrors DoMoveTo but publishes a save-to-manual message, so the single stays in the
        /// workspace list.
        /// </summary>
        private bool DoCopyTo(ManualTreeItemViewModel selected, WorkspaceArticleViewModel articleToCopy)
        {
            var manual = selected.GetRootParent().Content as ManualViewModel;
            var chapter = selected.Content as ManualChapterViewModel;

            _messenger.Publish(new UserActionMsg.WorkspaceSaveArticleToManualMessage(
                    articleToCopy.OriginalFilePath,
                    manual.OriginalFilePath,
                    chapter.Id));

            Dispatcher.Invoke(new Action(RefreshCollectionView));
            PDMessageBox.Info("Success!", "Guide copied successfully.");
            return true;
        }


        private void DoNewArticle()
        {
            _messenger.Publish(new UserActionMsg.WorkspaceAddSingleMessage());
        }

        /// <summary>
        /// The delete message is published only on Yes; the list entry is removed later, when
        /// OnSingleDeletedMessage arrives.
        /// </summary>
        private void DoDeleteArticle(WorkspaceArticleViewModel model)
        {
            PDMessageBox.Ask("Guide delete", "Are you sure you want to delete this guide?",
                result =>
                {
                    if (result == SOLVARIO.Core.UI.MessageBoxResult.Yes)
                    {
                        _messenger.Publish(new UserActionMsg.WorkspaceDeleteSingleMessage(model.OriginalFilePath));
                    }
                });
        }

        /// <summary>
        /// The new single is looked up in CoreGlobal.Workspace.Singles by path, and First throws
        /// InvalidOperationException if none matches. The new entry is added, the view refreshed
        /// and the entry selected.
        /// </summary>
        private void OnSingleAdded(UIMsg.OnSingleAddedMessage e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                DocumentWorkspace workspace = CoreGlobal.Workspace;
                DocumentWorkspaceArticleReference single =
                    workspace.Singles.First(s => s.Path == e.Path);

                WorkspaceArticleViewModel vm = WorkspaceMapper.ToViewModel(single);
                Articles.Add(vm);
                RefreshCollectionView();
                Selected = vm;

                if (e.Open)
                {
                    // BeginInvoke queues the open request behind the current dispatcher work, so
                    // the list update finishes before the guide is opened.
                    Dispatcher.BeginInvoke(
                        (Action)(() => _messenger.Publish(new UserActionMsg.ArticleOpenByPathMessage(single.Path))));
                }
            }));
        }

        private void OnSingleDeleted(UIMsg.OnSingleDeletedMessage e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // First throws if no listed article has the deleted path.
                var toDelete = Articles.First(a => a.OriginalFilePath == e.Path);
                Articles.Remove(toDelete);
            }));
        }

        public override void OnNavigatedTo(object extraData = null)
        {
            base.OnNavigatedTo(extraData);

            // Only the first navigation loads the list.
            if (_navigated)
                return;

            RefreshArticles();

            _navigated = true;
        }

        private void RefreshArticles()
        {
            // A new collection is assigned before it is filled, and each single in the workspace
            // becomes one view model.
            Articles = new ObservableCollection<WorkspaceArticleViewModel>();
            foreach (DocumentWorkspaceArticleReference single in CoreGlobal.Workspace.Singles)
            {
                Articles.Add(WorkspaceMapper.ToViewModel(single));
            }
        }

        private void DoOpenArticle(WorkspaceArticleViewModel article)
        {
            // The guide is opened directly through the window manager, with null as the second
            // argument, instead of by message.
            PDWindowManager.OpenArticle(article.OriginalFilePath, null);
        }

        private void DoRenameArticle(WorkspaceArticleViewModel article)
        {
            _messenger.Publish(new UserActionMsg.RenameArticleMessage(article.OriginalFilePath));
        }

        #endregion

        #region Debugging

        /// <summary>
        /// The sample dates lie minutes, hours and days in the past and fifty days ahead, so the
        /// designer shows different relative times; _search is set on the field, so no change
        /// notification is raised.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            Articles = new ObservableCollection<WorkspaceArticleViewModel>();
            Articles.Add(new WorkspaceArticleViewModel("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Praesent placerat luctus interdum. Sed lacinia blandit neque. Sed convallis nullam.", DateTime.Now.AddDays(-3), string.Empty));
            Articles.Add(new WorkspaceArticleViewModel("New Guide 2", DateTime.Now.AddDays(-3), string.Empty));
            Articles.Add(new WorkspaceArticleViewModel("New Guide 3", DateTime.Now.AddMinutes(-20), string.Empty));
            Articles.Add(new WorkspaceArticleViewModel("New Guide 4", DateTime.Now.AddHours(-20), string.Empty));
            Articles.Add(new WorkspaceArticleViewModel("New Guide 5", DateTime.Now.AddDays(50), string.Empty));
            _search = "Search text";
        }

        #endregion
    }
}
