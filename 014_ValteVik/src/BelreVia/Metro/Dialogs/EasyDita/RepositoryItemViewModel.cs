/*
 * Tree node view model for browsing repository items through an IEasyDitaAPI provider. Each node
 * wraps a RepositoryItem and, when asked, loads its children. For a container it either asks the
 * provider or reuses the children the container already has; a leaf gets an empty list. Child
 * nodes receive the same provider and LastItemType, so the filter applies through the whole
 * subtree. Results are applied to Children in a continuation on the synchronization context
 * captured at call time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using SOLVARIO.Common;
using SOLVARIO.Outputs.Remote.EasyDita;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;

namespace BelreVia.Metro.Dialogs.EasyDita
{
    public class RepositoryItemViewModel : TreeViewItemViewModel
    {
        private readonly IEasyDitaAPI _provider;

        public RepositoryItemViewModel(TreeViewItemType type, IEasyDitaAPI provider, RepositoryItem content)
        : base(type, null, content)
        {
            _provider = provider;
        }

        public RepositoryItemViewModel(TreeViewItemType type, IEasyDitaAPI provider, RepositoryItem content, TreeViewItemViewModel parent)
        : base(type, parent, content)
        {
            _provider = provider;
        }

        /// <summary>
        /// The node identity is the wrapped item's Id.
        /// </summary>
        public override object Id
        {
            get { return Content.Id; }
        }

        /// <summary>
        /// Hides the base Content with a typed view. The getter casts the stored object back to
        /// RepositoryItem.
        /// </summary>
        public new RepositoryItem Content
        {
            get { return (RepositoryItem)base.Content; }
            set { base.Content = value; }
        }

        /// <summary>
        /// Upper bound on child node types. A child is created only if its type compares less than
        /// or equal to this value.
        /// </summary>
        public TreeViewItemType LastItemType { get; set; }

        public override Task LoadChildren(bool force = true)
        {
            try
            {
                // The placeholder sits alone in Children while loading. It is removed on success,
                // and Children is emptied on failure.
                Children.Clear();
                Children.Add(DummyChild);

                Task<IEnumerable<RepositoryItem>> req;

                if (Content is RepositoryContainer)
                {
                    var container = (RepositoryContainer)Content;
                    
                    // The provider is called when a reload is forced, or when the cached array is
                    // empty. With force false, an empty container is therefore fetched again every
                    // time.
                    if (force || container.Children.Length == 0)
                    {
                        req = this._provider.GetContentAsync((RepositoryContainer)Content);
                    }
                    else
                    {
                        req = Task.Factory.StartNew(() => ((IEnumerable<RepositoryItem>)container.Children).AsEnumerable());
                    }
                }
                else
                {
                    // Leaves have no children, so they get an already-empty result.
                    req = Task.Factory.StartNew(() => new List<RepositoryItem>().AsEnumerable());
                }

                // Runs on the context captured when LoadChildren is called, so Children is changed
                // there rather than on a pool thread.
                return req.ContinueWith(t =>
                {
                    if (!t.IsFaulted)
                    {
                        Children.Remove(DummyChild);

                        foreach (var i in t.Result)
                        {
                            var type = i is RepositoryContainer ? TreeViewItemType.Container : TreeViewItemType.Leaf;

                            // Filtering happens here, so items above the limit are never wrapped.
                            // Each child copies the limit.
                            if (type <= this.LastItemType)
                                Children.Add(new RepositoryItemViewModel(type, this._provider, i, this) { LastItemType = this.LastItemType });
                        }

                        OnChildrenLoaded();
                    }
                    else
                    {
                        // Faulted loads leave the node with no children, the placeholder included,
                        // and are only logged.
                        Children.Clear();
                        PDLog.Error(t.Exception);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception e)
            {
                PDLog.Error(e);
            }
            // Reached only when setting up the request throws. Otherwise the continuation task is
            // returned from inside the try block.
            return base.LoadChildren();
        }
    }
}
