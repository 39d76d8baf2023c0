/*
 * A placeholder child that container items hold until their real children load. It is a leaf shown
 * as "Loading...", and its fresh Guid id is not expected to match ids in a selection path.
 */
using System;
using GalaSoft.MvvmLight;

namespace BelreVia.Metro.Dialogs.GenericBrowseDialogs
{
    public class TreeViewLoadingItemViewModel : TreeViewItemViewModel
    {
        private readonly Guid _id;

        public TreeViewLoadingItemViewModel(TreeViewItemViewModel parent)
            : base(TreeViewItemType.Leaf, parent, "Loading...")
        {
            _id = Guid.NewGuid();
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public override object Id
        {
            get { return _id; }
        }

        public override string ToString()
        {
            return "Loading...";
        }
    }
}
