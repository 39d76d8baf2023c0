/*
 * Keeps the list of manuals in the open workspace for the manuals page and turns the page's
 * commands into messenger requests. The list is built from CoreGlobal.Workspace on the first
 * navigation and whenever a workspace is opened. After that, created, removed and changed messages
 * patch it in place on the dispatcher. Commands such as rename, delete, open and export never
 * change the list themselves: they publish user-action messages carrying the manual's file path. A
 * 30-second timer refreshes each item's displayed time, and search changes refresh the page's
 * collection view so its filter runs again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Se7enRedLines;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Core.UI;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines.IoC;
using MVVM = Se7enRedLines.UI.MVVM;

// ReSharper disable once CheckNamespace
namespace BelreVia.Metro.WorkspacePages
{
    public class WorkspaceManualsPageViewModel : MVVM.PageViewModel
    {
        private string _search;
        private ObservableCollection<ManualViewModel> _manuals;

        /// <summary>
        /// Command names that the view binds to; Initialize maps each one to its handler.
        /// </summary>
        internal const string CommandManualNew = "manual.new";
        internal const string CommandManualRename = "manual.rename";
        internal const string CommandManualDelete = "manual.delete";
        internal const string CommandManualSaveAsPackage = "manual.saveaspackage";
        internal const string CommandManualImport = "manual.import";
        internal const string CommandManualOpen = "manual.open";

        /// <summary>
        /// Event name raised when the search text changes; it triggers OnFilterChanged.
        /// </summary>
        internal const string EventSearchChanged = "search.changed";

        public WorkspaceManualsPageViewModel()
        {
            Manuals = new ObservableCollection<ManualViewModel>();
        }

        public string Search
        {
            get { return _search; }
            set { Set(() => Search, ref _search, value); }
        }
        
        public ObservableCollection<ManualViewModel> Manuals
        {
            get { return _manuals; }
            set { Set(() => Manuals, ref _manuals, value); }
        }

        protected override void Initialize()
        {
            base.Initialize();

            AddCommand<ManualViewModel>(CommandManualRename, DoManualRename);
            AddCommand<ManualViewModel>(CommandManualDelete, DoDeleteManual);
            AddCommand<ManualViewModel>(CommandManualOpen, DoOpenManual);
            AddCommand<ManualViewModel>(CommandManualSaveAsPackage, DoSaveAsPackage);
            AddCommand(CommandManualNew, DoAddManual);
            AddCommand(CommandManualImport, DoImportManual);
            // This event only re-runs the view's filter; the filtering rule itself sits in the
            // page's OnFilter.
            AddEvent(EventSearchChanged, OnFilterChanged);

            _messenger = PDRuntimeContext.Current.IoC.Resolve<IMessenger>();
            _messenger.Subscribe<DocManualMsg.ManualCreatedMessage>(this, OnManualCreated);
            _messenger.Subscribe<DocManualMsg.ManualRemovedMessage>(this, OnManualRemoved);
            _messenger.Subscribe<DocManualMsg.ManualChangedMessage>(this, OnManualChanged);
            // Every 30 seconds (30000 ms), each item recomputes its displayed time, so relative
            // times stay current without reloading.
            _timer = new Timer(TimeSpan.FromSeconds(30).TotalMilliseconds);
            _timer.Elapsed += (sender, args) => Manuals.ForEach(a => a.RefreshTime());
            _timer.Start();

            _messenger.Subscribe<UIMsg.WorkspaceOpenedMessage>(this, OnWorkspaceOpened);
        }

        private void DoManualRename(ManualViewModel model)
        {
            _messenger.Publish(new UserActionMsg.ManualRenameMessage(model.OriginalFilePath));
        }
        
        private void DoImportManual()
        {
            _messenger.Publish(new UserActionMsg.ImportManualPackageMessage());
        }

        private void DoSaveAsPackage(ManualViewModel manual)
        {
            _messenger.Publish(new UserActionMsg.ExportManualAsPackageMessage(manual.OriginalFilePath));
        }

        /// <summary>
        /// A newly opened workspace has a different set of manuals, so the search is cleared and
        /// the list is rebuilt from scratch.
        /// </summary>
        private void OnWorkspaceOpened(UIMsg.WorkspaceOpenedMessage e)
        {
            Search = string.Empty;
            RefreshManuals();
        }
    
        /// <summary>
        /// Refreshing the collection view re-evaluates WorkspaceManualsPage.OnFilter for each item
        /// against the current Search.
        /// </summary>
        private void OnFilterChanged()
        {
            ItemsControl listbox = ((WorkspaceManualsPage)Page).listbox;
            XamlExtensions.GetCollectionView(listbox).Refresh();
        }
        private IMessenger _messenger;
        private Timer _timer;
        /// <summary>
        /// Set after the first navigation, so later visits keep the existing list, which is kept
        /// current by messages.
        /// </summary>
        private bool _navigated;

        public override void OnNavigatedTo(object extraData = null)
        {
            base.OnNavigatedTo(extraData);

            if (_navigated)
            {
                return;
            }

            RefreshManuals();

            _navigated = true;
        }

        /// <summary>
        /// Replaces the list contents rather than the collection instance. The Select runs lazily
        /// inside the loop, after Clear, so the list is built from the workspace as it is at that
        /// moment.
        /// </summary>
        private void RefreshManuals()
        {
            var manuals = CoreGlobal.Workspace.Manuals
                .Select(m => m.ToViewModel());

            Manuals.Clear();

            foreach (var manual in manuals)
            {
                Manuals.Add(manual);
            }
        }

        private void DoDeleteManual(ManualViewModel model)
        {
            // Removal is only requested here, after a Yes answer; the list changes when a
            // ManualRemovedMessage comes back.
            PDMessageBox.Ask("Manual delete", "Do you really want to delete this manual?",
                result =>
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        _messenger.Publish(new UserActionMsg.WorkspaceRemoveManualMessage(model.OriginalFilePath));
                    }
                });
        }
        private void OnManualCreated(DocManualMsg.ManualCreatedMessage e)
        {
            // The update runs through the dispatcher because the bound ObservableCollection must
            // be changed on the UI thread.
            Dispatcher.Invoke(new Action(() =>
            {
                var raw = CoreGlobal.Workspace.Manuals.First(m => m.Path == e.FileName);
                var manual = raw.ToViewModel();

                Manuals.Add(manual);
            }));
        }

        private void OnManualRemoved(DocManualMsg.ManualRemovedMessage e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Paths are compared with ordinal string equality, so every entry with exactly
                // that path is removed.
                Manuals.RemoveAll(m => m.OriginalFilePath.Equals(e.FileName));
            }));
        }

        private void OnManualChanged(DocManualMsg.ManualChangedMessage e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                var man = CoreGlobal.Workspace.Manuals.FirstOrDefault(m => m.Path == e.ManualFileName);
                if (man == null)
                {
                    return;
                }
                // If the list was never filled (for example, the page was not yet visited) while
                // the workspace has manuals, it is rebuilt first so the changed entry can be
                // found.
                if (Manuals.Count == 0 && CoreGlobal.Workspace.Manuals.Length > 0)
                {
                    RefreshManuals();
                }
                var manual = Manuals.FirstOrDefault(m => m.OriginalFilePath.Equals(e.ManualFileName));
                if (manual == null)
                {
                    return;
                }
                // The existing item is updated in place instead of being replaced, which keeps its
                // position and any selection in the list.
                manual.Title = man.Title;
                manual.ModifiedAt = man.ModifiedAt;
                manual.RefreshTime();
            }));
            // Runs after the update so the filter sees the new title. For example, with Search
            // "guide", a manual renamed from "Guide A" to "Intro" drops out of the view.
            RefreshCollectionView();
        }

        /// <summary>
        /// Same as OnFilterChanged, but routed through the dispatcher so messenger handlers can
        /// call it.
        /// </summary>
        private void RefreshCollectionView()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                ItemsControl listbox = ((WorkspaceManualsPage)Page).listbox;
                XamlExtensions.GetCollectionView(listbox).Refresh();
            }));
        }

        private void DoOpenManual(ManualViewModel model)
        {
            _messenger.Publish(new UserActionMsg.ManualOpenByPathMessage(model.OriginalFilePath));
        }

        private void DoAddManual()
        {
            _messenger.Publish(new UserActionMsg.WorkspaceAddManualMessage());
        }

        /// <summary>
        /// Sample data for the designer: two manuals, and a search text so filtering can be seen.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            Manuals = new ObservableCollection<ManualViewModel>();
            var m1 = new ManualViewModel("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Praesent placerat luctus interdum. Sed lacinia blandit neque. Sed convallis nullam.", "Default Description", "Anonimous", DateTime.Now, string.Empty);
            var m2 = new ManualViewModel("Manual 2", "Default Description", "Anonimous", DateTime.Now, string.Empty);
            Manuals.Add(m1);
            Manuals.Add(m2);
            Search = "manual";
        }
    }
}
