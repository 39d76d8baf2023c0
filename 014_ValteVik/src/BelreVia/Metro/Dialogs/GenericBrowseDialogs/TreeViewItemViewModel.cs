using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using SOLVARIO.Common;

namespace BelreVia.Metro.Dialogs.GenericBrowseDialogs
{
    /// <summary>
    /// Base for lazily loaded tree nodes that can also open and select a node by a path of Ids from
    /// the root downward.
    /// </summary>
    public abstract class TreeViewItemViewModel : ObservableObject
    {
        private TreeViewItemType _type;
        private bool _isExpanded;
        private bool _isSelected;
        private TreeViewItemViewModel _parent;

        protected TreeViewItemViewModel DummyChild;
        private object[] _selectionIdPathStack;
        private int _selectionIndex;

        /// <summary>
        /// Gets the id.
        /// </summary>
        public abstract object Id { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewItemViewModel" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="content">The content.</param>
        protected TreeViewItemViewModel(TreeViewItemType type, TreeViewItemViewModel parent, object content)
        {
            Type = type;
            Content = content;
            Parent = parent;

            Children = new ObservableCollection<TreeViewItemViewModel>();
            if (type == TreeViewItemType.Container)
            {
                // Containers start with one placeholder child; HasDummyChild detects it to trigger
                // LoadChildren on first expand.
                this.Children.Add(DummyChild = new TreeViewLoadingItemViewModel(this));
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public TreeViewItemType Type
        {
            get { return _type; }
            set { Set(() => Type, ref _type, value); }
        }

        /// <summary>
        /// Gets the content.
        /// </summary>
        public object Content { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                Set(() => IsExpanded, ref _isExpanded, value);

                // Expanding a node recursively expands every ancestor, so a deep target becomes
                // visible.
                if (_isExpanded && _parent != null)
                    _parent.IsExpanded = true;

                // Lazy load the child items, if necessary.
                if (HasDummyChild)
                    this.LoadChildren();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(() => IsSelected, ref _isSelected, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has dummy child.
        /// </summary>
        public bool HasDummyChild
        {
            get { return this.Children.Count == 1 && this.Children[0] == DummyChild; }
        }

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        public TreeViewItemViewModel Parent
        {
            get { return _parent; }
            set { Set(() => Parent, ref _parent, value); }
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        public ObservableCollection<TreeViewItemViewModel> Children { get; private set; }

        /// <summary>
        /// Loads the children.
        /// </summary>
        public virtual Task LoadChildren(bool force = true) { return Task.FromResult(0); }

        /// <summary>
        /// Sets the selected item.
        /// </summary>
        /// <param name="selectionIdPathStack">The selection id path stack.</param>
        public virtual void SetSelectedItem(object[] selectionIdPathStack)
        {
            this.SetSelectedItem(selectionIdPathStack, 0);
        }

        public virtual TreeViewItemViewModel GetRootParent()
        {
            // A root node returns null here, not itself.
            if (Parent == null)
                return null;

            var parent = Parent;
            while (parent.Parent != null)
                parent = parent.Parent;

            return parent;
        }
        
        protected void SetSelectedItem(object[] selectionIdPathStack, int selectionIndex)
        {
            _selectionIdPathStack = selectionIdPathStack;
            _selectionIndex = selectionIndex;

            this.CheckDefaultSelection();
        }

        protected bool CheckDefaultSelection()
        {
            // Matches this node against the path entry at the current depth; e.g. path [manual,
            // chapter, article] at index 1 compares with the chapter Id.
            if (_selectionIdPathStack != null && _selectionIdPathStack.Length > 0 &&
                _selectionIndex < _selectionIdPathStack.Length &&
                object.Equals(this.Id, _selectionIdPathStack[_selectionIndex]))
            {
                // The last entry is selected; earlier entries are expanded, which loads children
                // and leads to OnChildrenLoaded continuing the walk.
                if (_selectionIndex == _selectionIdPathStack.Length - 1)
                    this.IsSelected = true;
                else
                {
                    bool childrenLoaded = !HasDummyChild;
                    this.IsExpanded = true;
                    if (childrenLoaded)
                        this.OnChildrenLoaded();
                }

                return true;
            }

            return false;
        }
        
        protected virtual void OnChildrenLoaded()
        {
            // Descends one level: finds the child whose Id equals the next path entry; when no
            // child matches, the walk stops silently.
            if (_selectionIdPathStack != null && _selectionIdPathStack.Length > 0 &&
                _selectionIndex + 1 < _selectionIdPathStack.Length)
            {
                // Child Id must not be null here, as Equals is called on it.
                TreeViewItemViewModel child = Children.FirstOrDefault(item => item.Id.Equals(_selectionIdPathStack[_selectionIndex + 1]));
                child?.SetSelectedItem(_selectionIdPathStack, _selectionIndex + 1);
            }
        }
    }
}
