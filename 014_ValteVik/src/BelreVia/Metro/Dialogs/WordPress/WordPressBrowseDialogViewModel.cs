/*
 * View model for a dialog that shows a WordPress account's posts as a parent-child tree and lets
 * the user pick or create one. OnShow takes the caller's context, resolves a client for its
 * account and pages all posts in on a worker thread. Then, on the UI thread, it builds root nodes
 * and reselects Context.Selected. Selection events enable OK through the context's CanDoOk, and
 * DoOk hands the chosen post to OnOk. The create commands add a post on the server, fetch it back
 * and insert it under the clicked node or at the root.
 */
using GalaSoft.MvvmLight.Command;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Remote.Wordpress;
using SOLVARIO.Outputs.Remote.Wordpress.Constants;
using SOLVARIO.Outputs.Remote.Wordpress.Models;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace BelreVia.Metro.Dialogs.WordPress
{
    public class WordPressBrowseDialogViewModel : BrowseDialogViewModel
    {
        #region Variables
        private string _title;
        private WordPressBrowseDialogContext _context;

        /// <summary>
        /// Event and command keys registered in Initialize; both create keys run the same handler.
        /// </summary>
        public const string EventSelectionChanged = "selection.changed";
        public const string EventSelectionClear = "selection.clear";
        public const string CommandCreatePage = "page.create";
        public const string CommandCreatePageBtn = "page.create_asbtn";

        /// <summary>
        /// Client for the context's account, set in OnShow; creating posts uses it, so OnShow must
        /// run first.
        /// </summary>
        private WordPressClient _provider;

        #endregion
        #region Properties

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public WordPressBrowseDialogContext Context
        {
            get { return _context; }
            set { Set(() => Context, ref _context, value); }
        }

        #endregion
        #region Initialization

        protected override void Initialize()
        {
            base.Initialize();

            AddEvent<TreeViewItemViewModel>(EventSelectionChanged, OnSelectionChanged);
            AddEvent(EventSelectionClear, DoSelectionClear);

            AddCommand<WordPressResourceViewModel>(CommandCreatePage, DoCreateBlogPost);
            AddCommand<WordPressResourceViewModel>(CommandCreatePageBtn, DoCreateBlogPost);

            RefreshButtons();
        }

        /// <summary>
        /// Non-resource items cast to null and disable OK; for a resource item, OK is enabled
        /// exactly when the context's CanDoOk returns true for its post.
        /// </summary>
        private void OnSelectionChanged(TreeViewItemViewModel treeItem)
        {
            var item = treeItem as WordPressResourceViewModel;
            SelectedNode = item;

            RefreshButtons();

            if (SelectedNode == null)
            {
                ChangeCommandState(CommandOk, false);
                return;
            }

            var canSelect = _context.CanDoOk(item.Content);
            ChangeCommandState(CommandOk, canSelect);
        }

        /// <summary>
        /// Only unmarks the selected node's IsSelected flag; SelectedNode itself is not assigned
        /// here.
        /// </summary>
        private void DoSelectionClear()
        {
            if (null != SelectedNode)
                SelectedNode.IsSelected = false;
        }

        private void RefreshButtons()
        {
            ChangeCommandState(CommandCreatePageBtn, true);
        }

        #endregion
        #region Evaluation

        /// <summary>
        /// Without a selection, shows a notice and stays open; otherwise OnOk gets the post, and a
        /// false result also keeps the dialog open.
        /// </summary>
        protected override void DoOk()
        {
            if (SelectedNode == null)
            {
                PDMessageBox.Info("Incorrect", "You need to select a folder");
                return;
            }

            if (_context.OnOk((Post)SelectedNode.Content))
            {
                Window.Close();
            }
        }

        [SuppressMessage("ReSharper", "IteratorNeverReturns")]
        private void DoCreateBlogPost(WordPressResourceViewModel parent)
        {
            // The input callback returns true whatever button was pressed, and only OK starts
            // creation. The new post takes the clicked node's post Id as ParentId, or null when
            // the command has no parameter, which makes it top level.
            PDMessageBox.Input("Create post", "Post name:", "", (newTitle, result) =>
            {
                if (result == MessageBoxResult.OK)
                {
                    // Create new post
                    var newPost = new Post {
                        Title = newTitle,
                        ParentId = parent?.Content.Id,
                        Content = "<p>Created In ValteVik</p>"
                    };

                    // On a worker thread, NewPost returns the new Id as a string, which is parsed
                    // with int.Parse, and GetPost refetches the stored post; a parse or network
                    // failure faults the task.
                    Task<Post> onTask = Task.Factory.StartNew(() => {
                        var postId = _provider.NewPost(newPost);
                        return newPost = _provider.GetPost(int.Parse(postId));
                    });

                    // The continuation runs on the synchronization context current here, so it
                    // pops the busy marker and edits tree collections on that thread.
                    PushBusy("creating...");

                    // Push content to top tree item
                    onTask.ContinueWith(t => {
                        PopBusy("creating...");

                        if (t.IsFaulted)
                        {
                            PDMessageBox.Error("Create post", "Failed while creating post.");
                            return;
                        }

                        // The new node is a Leaf whose post snapshot holds only the new post
                        // itself.
                        var child = new WordPressResourceViewModel(new[] { t.Result }, t.Result, parent, TreeViewItemType.Leaf);

                        // LoadChildren rebuilds the parent's children from its original snapshot,
                        // which lacks the new post, so the child is appended afterwards; then the
                        // parent is expanded and the child selected.
                        if (parent != null)
                        {
                            // Clear the dummy child item
                            parent.LoadChildren().ContinueWith(_ => {
                                parent.Children.Add(child);
                                parent.IsExpanded = true;
                                child.IsSelected = true;
                            }, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        else
                        {
                            Root.Add(child);
                            child.IsSelected = true;
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }

                return true;
            }, "To ensure compatibility with other tools unallowed characters will be automatically removed or converted to underscores.");
        }
        #endregion

        /// <summary>
        /// navContext must be a WordPressBrowseDialogContext; any other type throws on the cast.
        /// </summary>
        protected internal override void OnShow(object navContext)
        {
            Context = (WordPressBrowseDialogContext)navContext;
            var ctx = Context;
            Title = ctx.Title;

            _provider = PDRuntimeContext.Current.IoC.Resolve<IWordPressProviderFactory>().GetProvider(ctx.Account);

            // Load all of the posts
            PushBusy("loading...");

            // Pages through posts 500 at a time, sorted by title. With 1200 posts, offsets 0, 500
            // and 1000 return 500, 500 and 200, and the short page ends the loop. With exactly
            // 1000 posts, a third, empty request at offset 1000 ends it.
            Task.Factory.StartNew(() => {
                var posts = new List<Post>();
                var start = 0;
                var number = 500;

                while (true)
                {
                    var data = _provider.GetPosts(new PostFilter { Order = Order.Ascending, OrderBy = PostOrderBy.Title, Offset = start, Number = number });
                    foreach (var post in data)
                    {
                        // Skips any post whose Id is already collected, so a post returned on two
                        // pages is kept once; the check scans the whole list for each post.
                        if (posts.Any(p => p.Id.Equals(post.Id)))
                            continue;

                        posts.Add(post);
                    }

                    if (data.Length < number)
                        break;

                    start += number;
                }

                return posts.ToArray();
            }).ContinueWith(t => {
                PopBusy("loading...");

                if (!t.IsFaulted)
                {
                    // Only posts with ParentId "0" become roots, in title order; each root gets
                    // the full post array and builds its whole subtree synchronously before the
                    // next one.
                    foreach (var item in t.Result.OrderBy(r => r.Title).Where(r => r.ParentId == "0"))
                    {
                        var vm = new WordPressResourceViewModel(t.Result, item);
                        Root.Add(vm);
                        vm.LoadChildren().Wait();
                    }

                    // Declared as null first so that the lambda can call itself recursively.
                    Func<ObservableCollection<TreeViewItemViewModel>, Post, TreeViewItemViewModel> findSelection = null;
                    // Depth-first search by Id: it checks the given level first, then loads and
                    // searches each node's children, expanding every ancestor on the way back from
                    // a match; it returns null when nothing is found.
                    findSelection = (posts, post) => {
                        var r = posts.FirstOrDefault(p => p.Id.Equals(post.Id));
                        if (r != null)
                            return r;

                        foreach (var p in posts)
                        {
                            p.LoadChildren().Wait();

                            var found = findSelection(p.Children, post);
                            if (found != null)
                            {
                                p.IsExpanded = true;
                                return found;
                            }
                        }

                        return null;
                    };

                    // Reselects the caller's preselected post if it exists in the tree; if not,
                    // nothing is selected.
                    if (Context.Selected != null)
                    {
                        var s = findSelection(Root, Context.Selected);
                        if (s != null)
                            s.IsSelected = true;
                    }
                }
                else
                {
                    // A failed load shows an error and cancels the dialog.
                    PDMessageBox.Error("Internet connection", "Posts couldn't be loaded. Please check your Internet connection.");
                    DoCancel();
                }

            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        #region Design

        /// <summary>
        /// Builds a sample tree for the designer: three roots, two children under each of the first
        /// two, and two grandchildren under the first child of the second root, with the last one
        /// selected.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            Title = "Please chhose name";

            var posts = Root = new ObservableCollection<TreeViewItemViewModel>();
            posts.Add(new WordPressResourceViewModel(null, new Post { Title = "Blog Post 1", Link = "http://wordpress.org/blog/post1" }) { IsExpanded = true });
            posts.Add(new WordPressResourceViewModel(null, new Post { Title = "Blog Post 2", Link = "http://wordpress.org/blog/post2" }) { IsExpanded = true });
            posts.Add(new WordPressResourceViewModel(null, new Post { Title = "Blog Post 3", Link = "http://wordpress.org/blog/post3" }) { IsExpanded = false });

            var post = (WordPressResourceViewModel)Root[0];
            post.Children.Clear();
            post.Children.Add(new WordPressResourceViewModel(null, new Post { Title = "Blog Post 1.1", Link = "http://wordpress.org/blog/post11" }, post, TreeViewItemType.Container) { IsExpanded = true });
            post.Children.Add(new WordPressResourceViewModel(null, new Post { Title = "Blog Post 1.2", Link = "http://wordpress.org/blog/post12" }, post, TreeViewItemType.Container) { IsExpanded = true });

            post = (WordPressResourceViewModel)Root[1];
            post.Children.Clear();
            post.Children.Add(new WordPressResourceViewModel(null, new Post { Title = "Blog Post 2.1", Link = "http://wordpress.org/blog/post21" }, post, TreeViewItemType.Container) { IsExpanded = true });
            post.Children.Add(new WordPressResourceViewModel(null, new Post { Title = "Blog Post 2.2", Link = "http://wordpress.org/blog/post22" }, post, TreeViewItemType.Container) { IsExpanded = true });

            post = (WordPressResourceViewModel)post.Children[0];
            post.Children.Clear();
            post.Children.Add(new WordPressResourceViewModel(null, new Post { Title = "Blog Post 2.2.1", Link = "http://wordpress.org/blog/post221" }, post, TreeViewItemType.Container) { IsExpanded = true });
            post.Children.Add(new WordPressResourceViewModel(null, new Post { Title = "Blog Post 2.2.2", Link = "http://wordpress.org/blog/post222" }, post, TreeViewItemType.Container) { IsExpanded = true, IsSelected = true });
        }
        #endregion
    }
}
