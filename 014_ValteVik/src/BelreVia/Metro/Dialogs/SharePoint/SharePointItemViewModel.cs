/*
 * Tree node for one SharePoint item that loads its subfolders on demand through the shared
 * provider. LoadChildren shows a placeholder child while loading. It then fills Children on the UI
 * thread with new nodes that inherit the provider and LastItemType, and signals completion through
 * OnChildrenLoaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;
using BelreVia.Metro.Models;
using SOLVARIO.Common;
using SOLVARIO.Outputs.Remote.SharePoint;

namespace BelreVia.Metro.Dialogs.SharePoint
{
    public class SharePointItemViewModel : TreeViewItemViewModel
    {
        readonly ISharePointProvider _provider;

        public SharePointItemViewModel(TreeViewItemType type, ISharePointProvider provider, SharePointItem content) : base(type, null, content) {
            _provider = provider;
        }

        public SharePointItemViewModel(TreeViewItemType type, ISharePointProvider provider, SharePointItem content, TreeViewItemViewModel parent) : base(type, parent, content) {
            _provider = provider;
        }

        /// <summary>
        /// A node's identity is its SharePoint item's Id, which the browse dialog matches to find a
        /// newly created folder.
        /// </summary>
        public override object Id {
            get { return Content.Id; }
        }

        public new SharePointItem Content
        {
            get { return (SharePointItem)base.Content; }
            set { base.Content = value; }
        }

        /// <summary>
        /// The deepest item type this subtree shows; each child gets a copy, so the limit holds at
        /// every level.
        /// </summary>
        public TreeViewItemType LastItemType { get; set; }

        public override Task LoadChildren(bool force = true)
        {
            try
            {
                // A successful load removes the placeholder child, and a failed one clears every
                // child.
                Children.Clear();
                // Source of children: a container with force true, or with no cached children,
                // asks the provider; with force false and cached children, those containers are
                // wrapped in a task; a non-container yields an empty array and no children.
                Children.Add(DummyChild);
                // perform the loading
                var taskProvider =
                    (Content is SharePointContainer) ?
                    ((force || (Content as SharePointContainer).Children.Length == 0) ?
                        _provider.GetFoldersAsync
                                    (Content as SharePointContainer, CancellationToken.None)
                    :
                        Task.Factory.StartNew(() => (Content as SharePointContainer)
                                                .Children.OfType<SharePointContainer>().ToArray())
                    )
                    :
                        (Task.Factory.StartNew(() => new SharePointContainer[0]));

                return
                    taskProvider
                        .ContinueWith(t =>
                        {
                            if (t.IsFaulted)
                            {
                                PDLog.Error(t.Exception);
                                Children.Clear();
                                return;
                            }
                            Children.Remove(DummyChild);
                            foreach (var newItem in t.Result)
                            {
                                var ntype = newItem is SharePointContainer ? TreeViewItemType.Container : TreeViewItemType.Leaf;
                                // Children whose type ranks above LastItemType in the enum order
                                // are left out of the tree.
                                if (ntype <= LastItemType)
                                    Children.Add(new SharePointItemViewModel(ntype, _provider, newItem, this) { 
                                        LastItemType = LastItemType
                                    });
                            }
                            OnChildrenLoaded();
                        }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception e)
            {
                PDLog.Error(e);
            }
            // Reached only when building the task throws; the normal path returns the task above.
            return base.LoadChildren();
        }


    }
}
