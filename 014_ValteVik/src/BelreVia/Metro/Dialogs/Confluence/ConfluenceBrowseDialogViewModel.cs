/*
 * Drives the Confluence browse dialog. OnShow receives a ConfluenceBrowseDialogContext as
 * navigation context, resolves a provider for its account, loads spaces asynchronously into the
 * tree roots and reselects the context's preselected item by its id path. A selection change
 * stores the node, toggles the create-page button and enables OK only when the context's CanDoOk
 * accepts the item. OK passes the selected item to the context's OnOk and closes the window when
 * it returns true. Creating a page prompts for a name, creates it through the provider, reloads
 * the parent and selects the new page, with continuations run on the captured synchronization
 * context.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MessageBoxResult = SOLVARIO.Core.UI.MessageBoxResult;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;
using SOLVARIO.Common;
using SOLVARIO.Core;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Remote.Confluence;

namespace BelreVia.Metro.Dialogs.Confluence
{
    public class ConfluenceBrowseDialogViewModel : BrowseDialogViewModel
    {
        #region Private fields

        private string _title;

        private ConfluenceBrowseDialogContext _context;

        /// <summary>
        /// Keys registered in Initialize; both create-page keys route to DoCreatePage, but only the
        /// button variant is enabled or disabled by selection.
        /// </summary>
        public const string EventSelectionChanged = "selection.changed";
        public const string CommandCreatePage = "page.create";
        public const string CommandCreatePageBtn = "page.create_asbtn";

        #endregion Private fields

        #region Protected fields
        /// <summary>
        /// Resolved per account in OnShow; DoCreatePage uses it, so creating a page depends on
        /// OnShow having run.
        /// </summary>
        private IConfluenceProvider _provider;
        #endregion Protected fields

        #region Public properties

        /// <summary>
        /// Dialogs title that is displayed on top of the dialog
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { Set("Title", ref _title, value); }
        }

        /// <summary>
        /// Dialogs execution content provided
        /// </summary>
        public ConfluenceBrowseDialogContext Context
        {
            get { return _context; }
            set { Set("Context", ref _context, value); }
        }

        #endregion Public properties

        #region Protected/Internal methods

        /// <summary>
        /// 	Called after object is constructed. You can override this method to get rid of constructors.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // Wires the selection event and both create-page commands, then sets the button
            // variant's state from the current selection.
            AddEvent<TreeViewItemViewModel>(EventSelectionChanged,OnSelectionChanged);
            AddCommand<ConfluenceResourceViewModel>(CommandCreatePage, DoCreatePage);
            AddCommand<ConfluenceResourceViewModel>(CommandCreatePageBtn, DoCreatePage);
            RefreshButtons();
        }

        private void OnSelectionChanged(TreeViewItemViewModel treeItem)
        {
            // Tree items that are not Confluence nodes become null here, which clears the
            // selection and leaves OK disabled.
            var item = treeItem as ConfluenceResourceViewModel;
            SelectedNode = item;
            RefreshButtons();
            // The null check short-circuits before item.Content is read, so an empty selection
            // disables OK without calling CanDoOk.
            var enable = SelectedNode != null && _context.CanDoOk(item.Content);
            ChangeCommandState(CommandOk, enable);
        }

        private void RefreshButtons()
        {
            // Only the button variant follows the selection; the plain create-page command is left
            // in whatever state it has.
            if (SelectedNode != null)
            {
                ChangeCommandState(CommandCreatePageBtn, true);
            }
            else
            {
                ChangeCommandState(CommandCreatePageBtn, false);
            }
        }

        /// <summary>
        /// 	Implements "Ok" button function, which checks the input and closes the dialog if necessary.
        /// </summary>
        protected override void DoOk()
        {
            // OnOk needs an item, so OK with nothing selected shows a message and keeps the dialog
            // open.
            if (SelectedNode == null)
            {
                PDMessageBox.Info("Incorrect", "You need to select a folder");
                return;
            }

            // The caller's callback decides whether the dialog closes; a false result leaves it
            // open.
            if (_context.OnOk((ConfluenceItem)SelectedNode.Content))
            {
                ((Window) Window).Close();
            }
        }

        private void DoCreatePage(ConfluenceResourceViewModel parent)
        {
            // The answer callback returns true whatever the user chose.
            PDMessageBox.Input("Create page", "Page name:", "", (newName, result) =>
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        // The new page is parented to the clicked node's item, which can be a
                        // space or another page.
                        var content = parent.Content;
                        var page = new ConfluencePage(newName, content);
                        // The busy marker pushed here is popped under the same key in the
                        // continuation, on both success and failure.
                        var task = _provider.CreateAsync(page, CancellationToken.None);
                        PushBusy("creating...", true, 0);
                        task.ContinueWith(t =>
                        {
                            PopBusy("creating...");
                            if (t.IsFaulted)
                            {
                                PDMessageBox.Error("Create page", "Failed while creating page.");
                            }
                            else
                            {
                                // force is true when the parent is collapsed and false when
                                // expanded; with false, LoadChildren calls the provider only for a
                                // space that has no cached children.
                                parent.LoadChildren(!parent.IsExpanded)
                                      .ContinueWith(t1 =>
                                      {
                                          // Finds the created page among the reloaded children by
                                          // matching its Id against the Id of the page returned by
                                          // CreateAsync.
                                          var item =
                                              parent.Children.OfType<ConfluenceResourceViewModel>()
                                                    .Where(c => c.Content is ConfluencePage)
                                                    .FirstOrDefault(c => ((ConfluencePage)c.Content).Id == t.Result.Id);

                                          // The parent is expanded in every case, but the new page
                                          // is selected only if the Id match succeeded.
                                          parent.IsExpanded = true;
                                          if (item != null)
                                          {
                                              item.IsSelected = true;
                                          }
                                      }, TaskScheduler.FromCurrentSynchronizationContext());
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    return true;
                }, "To ensure compatibility with other tools unallowed characters will be automatically removed or converted to underscores.");
        }

        protected internal override void OnShow(object navContext)
        {
            // The navigation context must be a ConfluenceBrowseDialogContext; any other object
            // makes this cast throw.
            Context = (ConfluenceBrowseDialogContext)navContext;
            var ctx = Context;
            Title = ctx.Title;
            
            // The provider comes from the IoC container's factory for the context account and is
            // shared by every node built below.
            _provider = PDRuntimeContext.Current.IoC.Resolve<IConfluenceProviderFactory>().GetProvider(ctx.Account);
            
            // Ids from the preselected item's path stack, handed to each root for reselection;
            // stays null when nothing is preselected.
            object[] selectedIdPathStack = null;
            if (ctx.Selected != null)
            {
                selectedIdPathStack = ctx.Selected.GetPathStack().Select(i => i.Id).ToArray();
            }

            PushBusy("loading...", true, 0);
            // Spaces load asynchronously; the continuation runs on the captured context so Root
            // can be changed there.
            _provider.GetSpacesAsync(CancellationToken.None).ContinueWith(t =>
                {
                    PopBusy("loading...");
                    if (t.IsFaulted)
                    {
                        // A failed load shows an error and cancels the dialog instead of showing
                        // an empty tree.
                        PDMessageBox.Error("Internet connection", "Repositories couldn't be loaded. Please check your Internet connection.");
                        DoCancel();
                    }
                    else
                    {
                        // Roots are added in name order, and each one is given the id path so the
                        // matching branch can select its node.
                        foreach (var one in t.Result.OrderBy(r => r.Name))
                        {
                            var root = new ConfluenceResourceViewModel(_provider, one);
                            Root.Add(root);
                            root.SetSelectedItem(selectedIdPathStack);
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        #endregion Protected/Internal methods

        #region Design time methods

        protected override void InitializeDesignTime()
        {
            // Sample data for the designer: three spaces with nested pages, built with a null
            // provider since nothing is fetched.
            Title = "Please chhose name";
            Root = new ObservableCollection<TreeViewItemViewModel>
            {
                new ConfluenceResourceViewModel(null, new ConfluenceSpace(string.Empty, "Space 1", new Uri("http://confluence.com/space1"))) { IsExpanded = true },
                new ConfluenceResourceViewModel(null, new ConfluenceSpace(string.Empty, "Space 2", new Uri("http://confluence.com/space2"))) { IsExpanded = true },
                new ConfluenceResourceViewModel(null, new ConfluenceSpace(string.Empty, "Space 3", new Uri("http://confluence.com/space3"))) { IsExpanded = false },
            };

            var r1 = (ConfluenceResourceViewModel)Root[0];
            // Existing children are cleared so each sample node holds exactly the pages added
            // next.
            r1.Children.Clear();
            r1.Children.Add(new ConfluenceResourceViewModel(null, new ConfluencePage("Page 1", r1.Content), r1) { IsExpanded = true });
            r1.Children.Add(new ConfluenceResourceViewModel(null, new ConfluencePage("Page 2", r1.Content), r1, TreeViewItemType.Leaf) { IsExpanded = true});

            var r2 = (ConfluenceResourceViewModel)Root[1];
            r2.Children.Clear();
            r2.Children.Add(new ConfluenceResourceViewModel(null, new ConfluencePage("Page 1", r2.Content), r2) { IsExpanded = true });
            r2.Children.Add(new ConfluenceResourceViewModel(null, new ConfluencePage("Page 2", r2.Content), r2, TreeViewItemType.Leaf) { IsExpanded = true });

            var r2c1 = (ConfluenceResourceViewModel)r2.Children[0];
            r2c1.Children.Clear();
            r2c1.Children.Add(new ConfluenceResourceViewModel(null, new ConfluencePage("Page 1", r2c1.Content), r2c1) { IsExpanded = true });
            // The deepest sample page is marked selected so the designer shows a selection.
            r2c1.Children.Add(new ConfluenceResourceViewModel(null, new ConfluencePage("Page 2", r2c1.Content), r2c1) { IsExpanded = true, IsSelected = true });
        }
        #endregion Design time methods
    }
}
