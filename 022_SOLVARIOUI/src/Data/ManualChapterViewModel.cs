/*
 * Represents a chapter that groups articles in a draggable list. It acts both as a group
 * (IDraggableGroupItem) and as an item that can itself be dragged, but it cannot belong to a
 * group. ArticleReferenceViewModel returns a chapter as its group, and both id views return the
 * same Guid.
 */
using GalaSoft.MvvmLight;
using SOLVARIO.Common;
using System;

namespace SOLVARIO.UI.Data
{
    public class ManualChapterViewModel : ObservableObject, IDraggableGroupItem, IDraggableItem
    {
        #region Private

        private string _title;
        private bool _isExpanded;

        #endregion

        public ManualChapterViewModel(Guid id, string title)
        {
            Id = id;
            _title = title;
            // Goes through the setter so chapters start expanded; no listener is attached yet, so
            // the event has no effect.
            IsExpanded = true;
        }

        #region Public Properties

        public Guid Id { get; protected set; }

        public string Title
        {
            get { return _title; }
            set { Set("Title", ref _title, value); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { Set("IsExpanded", ref _isExpanded, value); }
        }

        #endregion

        #region IDraggableItem

        object IDraggableItem.Id
        {
            get { return Id; }
        }

        object IDraggableGroupItem.Id
        {
            get { return Id; }
        }

        /// <summary>
        /// False tells drag code not to use Group; the Group accessors below throw
        /// NotSupportedException, so callers must check this flag first.
        /// </summary>
        bool IDraggableItem.SupportGrouping
        {
            get { return false; }
        }

        IDraggableGroupItem IDraggableItem.Group
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        #endregion

        public override string ToString()
        {
            return $"Chapter: {Title}";
        }
    }
}
