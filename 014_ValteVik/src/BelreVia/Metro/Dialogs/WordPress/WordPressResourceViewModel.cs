/*
 * Tree node for one WordPress post that builds its child nodes from a shared array of all loaded
 * posts, matching each post's ParentId to this post's Id. Loading recurses, so calling
 * LoadChildren on a root creates its whole subtree at once, and Id exposes the post's Id for
 * matching nodes.
 */
using System.Threading.Tasks;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;
using SOLVARIO.Common;
using SOLVARIO.Outputs.Remote.Wordpress.Models;
using System;
using System.Linq;

namespace BelreVia.Metro.Dialogs.WordPress
{
    public class WordPressResourceViewModel : TreeViewItemViewModel
    {
        #region Variables

        private string _name;
        private readonly Post[] _allBlogPosts;
        #endregion

        /// <summary>
        /// Container item
        /// </summary>
        public WordPressResourceViewModel(Post[] allBlogPosts, Post container)
            : base(TreeViewItemType.Container, null, container)
        {
            // Name and Path come from the post's Name and Link; the first two constructors always
            // make a Container node, and the third takes the type.
            _allBlogPosts = allBlogPosts;

            Name = container.Name;
            Path = container.Link;
        }

        /// <summary>
        /// Container item
        /// </summary>
        public WordPressResourceViewModel(Post[] allBlogPosts, Post container, TreeViewItemViewModel parent)
            : base(TreeViewItemType.Container, parent, container)
        {
            _allBlogPosts = allBlogPosts;

            Name = container.Name;
            Path = container.Link;
        }

        /// <summary>
        /// Tree item
        /// </summary>
        public WordPressResourceViewModel(Post[] allBlogPosts, Post container, TreeViewItemViewModel parent, TreeViewItemType type)
            : base(type, parent, container)
        {
            _allBlogPosts = allBlogPosts;

            Name = container.Name;
            Path = container.Link;
        }

        #region Properties

        public override object Id
        {
            get { return Content.Id; }
        }

        public string Name
        {
            get { return _name; }
            set { Set(() => Name, ref _name, value); }
        }

        public string Path { get; protected internal set; }

        #endregion
        #region New

        /// <summary>
        /// Hides the base Content with a typed view; content that is not a Post makes the cast
        /// throw.
        /// </summary>
        public new Post Content
        {
            get { return (Post)base.Content; }
            set { base.Content = value; }
        }

        public override string ToString()
        {
            return Content.Name;
        }

        /// <summary>
        /// Clears existing children, filters the snapshot for posts whose ParentId equals this
        /// post's Id, and adds a Container node for each, loading it recursively. Any exception,
        /// such as a null snapshot on design items, is logged and swallowed, and the base task is
        /// returned regardless.
        /// </summary>
        public override Task LoadChildren(bool force = true)
        {
            try
            {
                Children.Clear();
                Children.Add(DummyChild);

                var posts = _allBlogPosts.Where(p => p.ParentId == Content.Id).ToArray();

                Children.Remove(DummyChild);
                foreach (var post in posts)
                {
                    var vm = new WordPressResourceViewModel(_allBlogPosts, post, this, TreeViewItemType.Container);
                    Children.Add(vm);

                    vm.LoadChildren(force).Wait();
                }

                OnChildrenLoaded();
            }
            catch (Exception ex)
            {
                PDLog.Error(ex);
            }

            return base.LoadChildren(force);
        }
        #endregion
    }
}
