/*
 * Bindable article section that takes part in drag-and-drop as a group item: steps can be placed
 * into it, but the section itself cannot be grouped.
 */
using System;
using GalaSoft.MvvmLight;
using SOLVARIO.Common;

namespace SOLVARIO.UI.Data
{
    [System.Diagnostics.DebuggerDisplay("Section: Title = {Title}")]
    public class ArticleSectionViewModel : ObservableObject, IDraggableGroupItem, IDraggableItem
    {
        private string _title;
        private bool _isExpanded;

        public ArticleSectionViewModel(Guid id, string title)
        {
            this.Id = id;
            _title = title;
            // Uses the property rather than the field, so new sections start expanded.
            IsExpanded = true; 
        }

        public Guid Id { get; protected set; }

        public string Title
        {
            get { return _title; }
            set
            {
                this.Set("Title", ref _title, value);
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                this.Set("IsExpanded", ref _isExpanded, value);
            }
        }

        object IDraggableItem.Id
        {
            get { return Id; }
        }

        object IDraggableGroupItem.Id
        {
            get { return Id; }
        }

        /// <summary>
        /// False tells drag handlers that sections are not grouped; the Group accessors below throw
        /// NotSupportedException on both get and set.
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

        /// <summary>
        /// Shallow copy: Id, Title and IsExpanded are copied, and so is the PropertyChanged
        /// delegate, so the original's subscribers also receive the clone's notifications.
        /// </summary>
        public ArticleSectionViewModel Clone()
        {
            return (ArticleSectionViewModel)MemberwiseClone();
        }
    }
}
