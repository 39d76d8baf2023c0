/*
 * Drives the SharePoint browse dialog as a tree that loads on demand. OnShow takes a
 * SharePointBrowseDialogContext, resolves a provider for its account and loads the top-level lists
 * as root nodes sorted by name. It then asks each root to reselect the context's preselected item.
 * Selection and other view changes go through OnSomethingChanged, which enables the create-folder
 * commands when a node is selected. It enables OK only when the context's CanDoOk accepts that
 * node and the file name. DoOk passes the choice to the context's OnOk, and DoCreateFolder makes a
 * subfolder, then reloads the parent and selects the new folder.
 */
#region

using System;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;
using BelreVia.Metro.Models;
using SOLVARIO.Common;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Remote.SharePoint;

#endregion

namespace BelreVia.Metro.Dialogs.SharePoint
{
    public class SharePointBrowseDialogViewModel : BrowseDialogViewModel
    {
        #region fields

        private string _title;
        private string _fileName;
        /// <summary>
        /// Set in OnShow; OnSomethingChanged and DoOk call its callbacks, so it has to be in place
        /// before selection events or OK arrive.
        /// </summary>
        private SharePointBrowseDialogContext _context;

        /// <summary>
        /// Created in OnShow for the context's account and handed to every tree node, which load
        /// their children through it.
        /// </summary>
        private ISharePointProvider _provider;
        #endregion
        #region properties

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        /// <summary>
        /// Narrows the base selection to this dialog's node type; the cast throws if the base holds
        /// a non-null node of another type.
        /// </summary>
        public new SharePointItemViewModel SelectedNode
        {
            get { return (SharePointItemViewModel)base.SelectedNode; }
            set { base.SelectedNode = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { Set(() => FileName, ref _fileName, value); }
        }

        public SharePointBrowseDialogContext Context
        {
            get { return _context; }
            set { Set(() => Context, ref _context, value); }
        }
        #endregion

        #region commands

        public const string EventSelectionChanged = "selection.changed";
        public const string EventSomethingChanged = "something.changed";
        
        public const string CommandCreatePage = "folder.create";
        public const string CommandCreatePageBtn = "folder.create_asbtn";
        #endregion

        #region methods

        protected override void Initialize()
        {
            base.Initialize();

            // Selection changes arrive with the base tree item type; OnSelectionChanged narrows
            // it.
            AddEvent<TreeViewItemViewModel>(EventSelectionChanged, OnSelectionChanged);
            AddEvent(EventSomethingChanged, OnSomethingChanged);

            // 
            // CREATE NEW PAGE
            // 
            AddCommand<SharePointItemViewModel>(CommandCreatePage, DoCreateFolder);
            // The menu command and its button variant run the same handler and are switched on and
            // off together by CheckCanCreateFolder.
            AddCommand<SharePointItemViewModel>(CommandCreatePageBtn, DoCreateFolder);
            // Sets the starting state of both create commands from whatever is selected at this
            // point.
            CheckCanCreateFolder();
        }

        private void CheckCanCreateFolder()
        {
            var enableNewBtn = SelectedNode != null;
            ChangeCommandState(CommandCreatePage, enableNewBtn);
            ChangeCommandState(CommandCreatePageBtn, enableNewBtn);
        }

        private void OnSomethingChanged()
        {
            CheckCanCreateFolder();
            if (SelectedNode == null)
            {
                ChangeCommandState(CommandOk, false);
                return;
            }

            // The caller decides what is valid; this view model never inspects the item or the
            // file name itself.
            var canDoOk = _context.CanDoOk(SelectedNode.Content, FileName);
            ChangeCommandState(CommandOk, canDoOk);
        }

        private void OnSelectionChanged(TreeViewItemViewModel treeItem)
        {
            // A selected node of any other type becomes null here, which disables OK and both
            // create commands.
            var spi = treeItem as SharePointItemViewModel;
            SelectedNode = spi;

            OnSomethingChanged();
        }

        protected override void DoOk()
        {
            if (SelectedNode == null)
            {
                // ReSharper disable once LocalizableElement
                PDMessageBox.Info("Incorrect", "You need to select a folder");
                return;
            }

            if (String.IsNullOrWhiteSpace(FileName))
            {
                PDMessageBox.Warning("ValteVik",
                    "Need to specify file name.");
            }
            // The window closes only when OnOk returns true; otherwise the dialog stays open for
            // another choice.
            if (_context.OnOk(SelectedNode.Content, FileName))
                Window.Close();
        }

        private void DoCreateFolder(SharePointItemViewModel selectedNode)
        {
            try
            {
                // The node to create under is captured when the command runs, and the work happens
                // in the input callback below.
                PDMessageBox.Input("New Folder",
                    "Folder name:",
                    "",
                    (newName, result) =>
                    {
                        // Nothing is created for a cancelled prompt or for a node whose content
                        // isn't a container.
                        if (result == MessageBoxResult.OK && selectedNode.Content is SharePointContainer)
                        {
                            if (String.IsNullOrWhiteSpace(newName))
                            {
                                PDMessageBox.Error("New Folder", "Name cannot be empty");
                                return true;
                            }

                            // The busy marker pushed here is popped on both outcomes: at once on
                            // failure, or after the parent's children have reloaded on success.
                            PushBusy("creating...");
                            // The continuation runs through the captured synchronization context,
                            // so the tree and message box calls inside it happen on the UI thread.
                            _provider.CreateFolder(selectedNode.Content as SharePointContainer, newName)
                                .ContinueWith(t =>
                                {
                                    if (t.IsFaulted)
                                    {
                                        PopBusy("creating...");
                                        PDMessageBox.Error("New Folder", "Failed to create folder.");
                                    }
                                    else
                                    {
                                        selectedNode.SetSelectedItem(null);
                                        // LoadChildren runs with its default force value, so the
                                        // folder list is fetched again from SharePoint; the new
                                        // folder's row is then found by matching the created
                                        // item's Id.
                                        selectedNode.LoadChildren().ContinueWith(t1 =>
                                        {
                                            // select new folder
                                            var newFolderVm =  selectedNode.Children.OfType<SharePointItemViewModel>()
                                                .FirstOrDefault(c =>
                                                    c.Content.Id == t.Result.Id);

                                            // The parent is expanded so the new folder can be seen
                                            // even if it was collapsed.
                                            selectedNode.IsExpanded = true;
                                            if (newFolderVm != null)
                                            {
                                                // A new folder has no subfolders, so any placeholder
                                                // child it carries is dropped before it is selected.
                                                if(newFolderVm.HasDummyChild)
                                                    newFolderVm.Children.Clear();
                                                newFolderVm.IsSelected = true;
                                            }

                                            PopBusy("creating...");
                                        });
                                    }
                                }, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        return true;
                    },
                    "To ensure compatibility with other tools unallowed characters will be automatically removed or converted to underscores.",
                    null); // end re-name block
            }
            catch (Exception e)
            {
                // Exceptions thrown synchronously from this block are only logged; a failed folder
                // creation task is reported by its continuation instead.
                PDLog.Error(e);
            }
        }
        protected internal override void OnShow(object navContext)
        {
            // navContext must be a SharePointBrowseDialogContext; any other non-null type makes
            // this cast throw.
            Context = (SharePointBrowseDialogContext)navContext;
            Title = Context.Title;
            FileName = Context.FileName;

            var account = Context.Account;
            _provider = PDRuntimeContext.Current.IoC.Resolve<ISharePointProviderFactory>().GetProvider(account);

            object[] selectedIdPathStack = null;
            if (Context.Selected != null)
            {
                // Turns the preselected item into the Ids along the path GetPathStack returns, so
                // each root can try to reselect it once loaded.
                selectedIdPathStack = Context.Selected.GetPathStack()
                    .Select(s => s.Id).Cast<object>().ToArray();
            }

            // Given to every root and passed down to each child; LoadChildren keeps only children
            // whose type does not rank above it.
            var lastItemType = Context.OnlyFolder ? TreeViewItemType.Container : TreeViewItemType.Leaf;

            PushBusy("loading...");
            // The continuation runs on the thread that called OnShow, which is where Root is
            // filled and message boxes are shown.
            _provider.GetListsAsync(CancellationToken.None)
                .ContinueWith(t =>
                {
                    // The busy marker is cleared before either branch, so a failed load doesn't
                    // leave it on.
                    PopBusy("loading...");
                    if (!t.IsFaulted)
                    {

                        foreach (var spv in t.Result.OrderBy(r => r.Name))
                        {
                            var vm = new SharePointItemViewModel(TreeViewItemType.Container, _provider, spv)
                            {
                                LastItemType = lastItemType
                            };

                            Root.Add(vm);
                            vm.SetSelectedItem(selectedIdPathStack);
                        }
                    }
                    else
                    {
                        PDMessageBox.Error("Internet connection",
                            "Lists couldn't be loaded. Please check your internet connection.");
                        // After the error, a failed list load closes the dialog through the cancel
                        // path.
                        DoCancel();
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Sample values for the designer; no context or provider exists here.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            Title = "Please choose item for uploader";
            FileName = "temp_file.docx";
        }
        #endregion
    }
}
