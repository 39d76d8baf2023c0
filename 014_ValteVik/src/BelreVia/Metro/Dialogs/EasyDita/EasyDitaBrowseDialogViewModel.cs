/*
 * Runs a tree browser over the repositories of one account. OnShow takes the context, resolves a
 * provider for its account and loads the repositories asynchronously into Root, each as a
 * container asked to select the preselected path. Selection changes update SelectedNode, the
 * create buttons and the OK state through the context's CanDoOk, and OK hands the chosen item to
 * OnOk. The create commands prompt for a name, create a folder or page through the provider, then
 * reload the parent node and select the new child.
 */
using SOLVARIO.Common;
using System.IO;
using GalaSoft.MvvmLight.Command;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs;
using Se7enRedLines;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using MessageBox=System.Windows.MessageBox;
using IWin32Window = System.Windows.Forms.IWin32Window;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;
using SOLVARIO.Common.Data;
using Se7enRedLines.UI;
using SOLVARIO.Outputs.Remote.EasyDita;
using System.Threading.Tasks;


namespace BelreVia.Metro.Dialogs.EasyDita
{
    public class EasyDitaBrowseDialogViewModel : BrowseDialogViewModel
    {
        #region Private members
        private string _title;
        /// <summary>
        /// Set in OnShow; OnSelectionChanged and DoOk call its delegates, so selection handling
        /// assumes OnShow has already run.
        /// </summary>
        private EasyDitaBrowseDialogContext _context;
        /// <summary>
        /// Resolved in OnShow for the context's account and shared by every root tree item and by
        /// the create commands.
        /// </summary>
        private IEasyDitaAPI _provider;
        #endregion

        #region Constants
        public const string EventSelectionChanged = "selection.changed";

        public const string CommandFolderCreate= "folder.create";
        public const string CommandFolderCreateBtn = "folder.create_asbtn";
        public const string CommandFolderRename = "folder.rename";

        public const string CommandFileCreate = "file.create";
        public const string CommandFileCreateBtn = "file.create_asbtn";
        public const string CommandFileRename = "file.rename";
        #endregion


        #region Public properties
        public string Title
        {
            get { return _title; }
            set { Set("Title", ref _title, value); }
        }

        public new RepositoryItemViewModel SelectedNode
        {
            get { return (RepositoryItemViewModel)base.SelectedNode; }
            set { base.SelectedNode = value; }
        }

        public EasyDitaBrowseDialogContext Context
        {
            get { return _context; }
            set { Set("Context", ref _context, value); }
        }
        #endregion

        #region Protected methods

        protected override void Initialize()
        {
            base.Initialize();

            // Selection events arrive as the base tree item type and are narrowed in
            // OnSelectionChanged.
            AddEvent<TreeViewItemViewModel>(EventSelectionChanged, OnSelectionChanged);
            
            // Each create action is bound twice, under a plain name and a button name, so
            // RefreshButtons can switch the button pair on its own without touching the plain
            // commands.
            AddCommand<RepositoryItemViewModel>(CommandFolderCreate, DoCreateFolder);
            AddCommand<RepositoryItemViewModel>(CommandFolderCreateBtn, DoCreateFolder);
            AddCommand<RepositoryItemViewModel>(CommandFileCreate, DoCreatePage);
            AddCommand<RepositoryItemViewModel>(CommandFileCreateBtn, DoCreatePage);

            AddCommand<RepositoryItemViewModel>(CommandFileRename, DoRenamePage);

            // Nothing is selected yet, so this disables both create buttons until a container is
            // chosen.
            RefreshButtons();
        }

        private void OnSelectionChanged(TreeViewItemViewModel treeItem)
        {
            // The as-cast yields null for any other tree item type, which then takes the null
            // branch and disables OK.
            var item = treeItem as RepositoryItemViewModel;

            SelectedNode = item;
            RefreshButtons();

            if (SelectedNode == null)
            {
                ChangeCommandState(CommandOk, false);
                return;
            }

            // The caller's CanDoOk decides from the underlying repository item alone whether OK is
            // enabled.
            var canOk = _context.CanDoOk(item.Content);
            ChangeCommandState(CommandOk, canOk);
        }

        private void RefreshButtons()
        {
            // Only containers take new children, so both create buttons follow whether the
            // selection is a RepositoryContainer; a resource or no selection disables them.
            if (SelectedNode != null && SelectedNode.Content is RepositoryContainer)
            {
                ChangeCommandState(CommandFolderCreateBtn, true);
                ChangeCommandState(CommandFileCreateBtn, true);
            }
            else
            {
                ChangeCommandState(CommandFolderCreateBtn, false);
                ChangeCommandState(CommandFileCreateBtn, false);
            }
        }

        protected override void DoOk()
        {
            if (SelectedNode == null)
            {
                PDMessageBox.Info("Incorrect", "You need to select a folder");
                return;
            }

            // A false result from OnOk keeps the dialog open; true closes it.
            if (_context.OnOk(SelectedNode.Content))
                Window.Close();
        }

        private void DoCreateFolder(RepositoryItemViewModel selectedNode)
        {
            // Cancel, or a selection that is not a container, creates nothing.
            PDMessageBox.Input("New Folder", "Folder name:", "", (newName, result) =>
                {
                    if (result == MessageBoxResult.OK && selectedNode.Content is RepositoryContainer)
                    {
                        // The typed name is normalized by ToValidName, and the folder is created
                        // as a child of the selected container.
                        var newFolder = new RepositoryContainer(EasyDitaHelper.ToValidName(newName), (RepositoryContainer)selectedNode.Content);
                        // The outer continuation runs on the synchronization context current when
                        // the prompt callback ran, so the error box and the reload start there.
                        _provider.CreateAsync(newFolder)
                            .ContinueWith(t =>
                            {
                                if (t.IsFaulted)
                                {
                                    PDMessageBox.Error("New Folder", "Failed to create folder.");
                                }
                                else
                                {
                                    
                                    // The selection is cleared before the reload, and LoadChildren
                                    // is passed the inverse of IsExpanded.
                                    selectedNode.SetSelectedItem(null);
                                    selectedNode.LoadChildren(!selectedNode.IsExpanded)
                                        .ContinueWith(t1 =>
                                            {
                                                // t.Result is the item returned by CreateAsync;
                                                // matching by Id finds its freshly loaded view
                                                // model, and when no child matches the node is only
                                                // expanded.
                                                var newChild = selectedNode.Children.OfType<RepositoryItemViewModel>()
                                                    .FirstOrDefault(c => c.Content.Id == t.Result.Id);
                             
                                                selectedNode.IsExpanded = true;
                             
                                                if (newChild != null)
                                                    newChild.IsSelected = true;
                                            });
                                }
                            },
                            TaskScheduler.FromCurrentSynchronizationContext());
                    }

                    return true;
                }, "To ensure compatibility with other tools easyDITA can only allow letters, numbers, underscores and dashes in folder names. Unallowed characters will be automatically removed, and spaces converted to underscores.");
        }

        private void DoCreatePage(RepositoryItemViewModel selectedNode)
        {
            PDMessageBox.Input("New Page", "Page name:", "", (s, result) =>
            {
                if (result == MessageBoxResult.OK && selectedNode.Content is RepositoryContainer)
                {
                    var name = EasyDitaHelper.ToValidName(s);
                    
                    // If the normalized name has no extension, .dita is appended, so a result of
                    // Intro becomes Intro.dita; a name that already has an extension keeps it.
                    if (!Path.HasExtension(name))
                        name += ".dita";
                    
                    // The page is created as an XML resource inside the selected container.
                    var newResource = new RepositoryResource(name, "application/xml", (RepositoryContainer)selectedNode.Content);
                    _provider.CreateAsync(newResource)
                        .ContinueWith(t =>
                                          {
                                              if (t.IsFaulted)
                                              {
                                                  PDMessageBox.Error("ValteVik", "Failed to create page.");
                                              }
                                              else
                                              {
                                                  // Same reload-and-select pattern as for folders;
                                                  // here both continuations run on the captured
                                                  // synchronization context.
                                                  selectedNode.SetSelectedItem(null);
                                                  selectedNode.LoadChildren(!selectedNode.IsExpanded)
                                                      .ContinueWith(t1 =>
                                                      {
                                                          var newChild = selectedNode.Children.OfType<RepositoryItemViewModel>()
                                                              .FirstOrDefault(c => c.Content.Id == t.Result.Id);
                             
                                                          selectedNode.IsExpanded = true;
                             
                                                          if (newChild != null)
                                                              newChild.IsSelected = true;
                                                      },  TaskScheduler.FromCurrentSynchronizationContext());
                                              }
                                          }, 
                                          TaskScheduler.FromCurrentSynchronizationContext());
                }

                return true;
            });
        }

        private void DoRenamePage(RepositoryItemViewModel selectedNode)
        {
            PDMessageBox.Input("Page rename", "Please entery new name for the page:", "", (s, result) =>
                {
                    if (result == MessageBoxResult.OK)
                    {
                        PDMessageBox.Info("Not Implemented", "Rename Page not implemented");
                    }

                    return true;
                });
        }
        /// <summary>
        /// navContext must be an EasyDitaBrowseDialogContext; the cast throws for any other type.
        /// </summary>
        protected internal override void OnShow(object navContext)
        {
            Context = (EasyDitaBrowseDialogContext) navContext;

            // Folder-only mode disables the plain file create and rename commands.
            if (Context.OnlyFolder)
            {
                ChangeCommandState(CommandFileCreate, false);
                ChangeCommandState(CommandFileRename, false);
            }

            Title = Context.Title;

            var account = Context.Account;
            _provider = PDRuntimeContext.Current.IoC.Resolve<IEasyDitaProviderFactory>().GetProvider(account);

            // The preselected item becomes the Ids along its path, boxed as objects, which each
            // root item receives through SetSelectedItem; it stays null when nothing is
            // preselected.
            object[] selectedIdPathStack = null;
            if (Context.Selected != null)
                selectedIdPathStack = Context.Selected.GetPathStack().Select(i => (object) i.Id).ToArray();

            // Folder-only mode gives the items Container as their LastItemType, otherwise Leaf.
            var lastItemType = Context.OnlyFolder ? TreeViewItemType.Container : TreeViewItemType.Leaf;

            // The busy label pushed here is popped at the start of the continuation, so it clears
            // whether the load succeeds or fails.
            PushBusy("loading...");

            _provider
                .GetRepositoriesAsync()
                .ContinueWith(t =>
                    {
                        PopBusy("loading...");

                        if (!t.IsFaulted)
                        {
                            // Repositories are sorted by Name, cast to RepositoryItem for the key,
                            // and each becomes a container root item sharing the one provider.
                            foreach (var r in t.Result.OrderBy(r => ((RepositoryItem) r).Name))
                            {
                                var item = new RepositoryItemViewModel(TreeViewItemType.Container, _provider, r);
                                item.LastItemType = lastItemType;
                                Root.Add(item);

                                // Every root gets the same Id path, or null when no item was
                                // preselected.
                                item.SetSelectedItem(selectedIdPathStack);
                            }
                        }
                        else
                        {
                            PDMessageBox.Error("Internet connection", "Repositories couldn't be loaded. Please check your internet connection.");
                            // A failed load shows an error and cancels the dialog instead of
                            // leaving an empty tree.
                            DoCancel();
                        }

                    }, TaskScheduler.FromCurrentSynchronizationContext());

        }

        /// <summary>
        /// Only a sample title is needed for the designer.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            Title = "Please choose item for uploader";
        }
        #endregion
    }
}
