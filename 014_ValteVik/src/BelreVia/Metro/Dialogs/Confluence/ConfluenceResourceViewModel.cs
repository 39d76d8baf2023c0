/*
 * Tree node view model wrapping one Confluence item, a space or a page, for the browse dialog.
 * Each node keeps the provider it was built with and passes it to the child nodes it creates.
 * LoadChildren puts a dummy child in place, gets pages from the provider for a space that is
 * forced or has no cached children and from the item's cached Children otherwise, then on the
 * captured synchronization context swaps the dummy for child nodes. Pages that have children
 * become containers and the rest become leaves.
 */
using System;
using System.Linq;
using SOLVARIO.Outputs.Remote.Confluence;
using System.Threading.Tasks;
using SOLVARIO.Common;

namespace BelreVia.Metro.Dialogs.Confluence
{
    public class ConfluenceResourceViewModel : GenericBrowseDialogs.TreeViewItemViewModel
    {
        #region Private fields

        private string _name;
        private readonly IConfluenceProvider _provider;

        #endregion Private fields

        #region Constructor

        /// <summary>
        /// Root constructor: no parent and always a container.
        /// </summary>
        public ConfluenceResourceViewModel(IConfluenceProvider provider, ConfluenceItem container)
            : base(GenericBrowseDialogs.TreeViewItemType.Container, null, container)
        {
            _provider = provider;
            Name = container.Name;
            Path = container.UserPath;
        }

        public ConfluenceResourceViewModel(IConfluenceProvider provider, ConfluenceItem container, GenericBrowseDialogs.TreeViewItemViewModel parent)
            : base(GenericBrowseDialogs.TreeViewItemType.Container, parent, container)
        {
            _provider = provider;
            Name = container.Name;
            Path = container.UserPath;
        }

        /// <summary>
        /// Constructor for loaded children, where the caller chooses container or leaf.
        /// </summary>
        public ConfluenceResourceViewModel(IConfluenceProvider provider, ConfluenceItem container, GenericBrowseDialogs.TreeViewItemViewModel parent, GenericBrowseDialogs.TreeViewItemType type)
            : base(type, parent, container)
        {
            _provider = provider;
            Name = container.Name;
            Path = container.UserPath;
        }

        #endregion Constructor

        #region Public properties

        public override object Id
        {
            get { return Content.Id; }
        }

        public string Name
        {
            get { return _name; }
            set { Set("Name", ref _name, value); }
        }

        public string Path { get; protected internal set; }

        /// <summary>
        /// Hides the base Content with a typed view; the getter casts, so base content that is not
        /// a ConfluenceItem throws.
        /// </summary>
        public new ConfluenceItem Content
        {
            get { return (ConfluenceItem)base.Content; }
            set { base.Content = value; }
        }

        #endregion Public properties

        public override string ToString()
        {
            return Content.Name;
        }

        public override Task LoadChildren(bool force = true)
        {
            try
            {
                // The dummy child stands in while loading; it is removed when results arrive, and
                // the list is emptied on failure.
                Children.Clear();
                Children.Add(DummyChild);

                Task<ConfluencePage[]> task;
                if (Content is ConfluenceSpace)
                {
                    var space = Content as ConfluenceSpace;
                    // A space goes to the provider when forced or when its cached children are
                    // empty; otherwise its cached pages are reused.
                    if (force || space.Children.Length == 0)
                    {
                        task = _provider.GetPagesAsync(space);
                    }
                    else
                    {
                        task = Task.Factory.StartNew(() => Content.Children.OfType<ConfluencePage>().ToArray());
                    }
                }
                else
                {
                    // Pages always take their children from the cached item, so no provider call
                    // is made for them.
                    task = Task.Factory.StartNew(() => Content.Children.OfType<ConfluencePage>().ToArray());
                }

                return task.ContinueWith(t =>
                    {
                        if (!t.IsFaulted)
                        {
                            Children.Remove(DummyChild);
                            foreach (var one in t.Result)
                            {
                                // A page with any children becomes an expandable container; one
                                // with none becomes a leaf.
                                var type = one.Children.Length > 0 ? GenericBrowseDialogs.TreeViewItemType.Container : GenericBrowseDialogs.TreeViewItemType.Leaf;
                                Children.Add(new ConfluenceResourceViewModel(_provider, one, this, type));
                            }

                            OnChildrenLoaded();
                        }
                        else
                        {
                            Children.Clear();
                            PDLog.Error(t.Exception);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception e)
            {
                // Failures while starting the load, such as a null provider on a design-time
                // space, are logged and fall through to the base load.
                PDLog.Error(e, null);
            }

            // Reached only when starting the load threw; the normal path returns the continuation
            // task above.
            return base.LoadChildren(force);
        }
    }
}
