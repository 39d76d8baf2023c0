/*
 * Holds one article entry for a list that groups articles under chapters and lets them be dragged.
 * IDraggableItem exposes the file path as the item id and the owning ManualChapterViewModel as its
 * group, so moving an item to another group reassigns Chapter. RefreshTime lets a periodic
 * refresher make views re-read the time properties.
 */
using GalaSoft.MvvmLight;
using SOLVARIO.Common;
using System;

namespace SOLVARIO.UI.Data
{
    public class ArticleReferenceViewModel : ObservableObject, ITimeAwareViewModel, IDraggableItem
    {
        #region Private

        private string _title;
        private ManualChapterViewModel _chapter;
        private DateTime _createdAt;
        private DateTime _modifiedAt;
        private bool _isDraft;

        #endregion

        /// <summary>
        /// Fields are assigned directly, so construction raises no change notifications. CreatedAt
        /// is not set here and keeps DateTime's default until a caller assigns it.
        /// </summary>
        public ArticleReferenceViewModel(string title, ManualChapterViewModel chapter, DateTime modifiedAt, bool isDraft)
        {
            _title = title;
            _chapter = chapter;
            _modifiedAt = modifiedAt;
            _isDraft = isDraft;
        }

        #region Public Properties
        /// <summary>
        /// The id is the file path, so it is null until OriginalFilePath is assigned; the
        /// constructor does not set it.
        /// </summary>
        public string Id
        {
            get { return OriginalFilePath; }
        }

        public string Title
        {
            get { return _title; }
            set { Set("Title", ref _title, value); }
        }

        public ManualChapterViewModel Chapter
        {
            get { return _chapter; }
            set { Set("Chapter", ref _chapter, value); }
        }

        public DateTime CreatedAt
        {
            get { return _createdAt; }
            set { Set("CreatedAt", ref _createdAt, value); }
        }

        public DateTime ModifiedAt
        {
            get { return _modifiedAt; }
            set { Set("ModifiedAt", ref _modifiedAt, value); }
        }

        public bool IsDraft
        {
            get { return _isDraft; }
            set { Set("IsDraft", ref _isDraft, value); }
        }
        public string OriginalFilePath { get; set; }

        #endregion

        #region IDraggableItem

        object IDraggableItem.Id
        {
            get { return Id; }
        }

        bool IDraggableItem.SupportGrouping
        {
            get { return true; }
        }

        /// <summary>
        /// The setter uses a cast with "as", so a group that is not a ManualChapterViewModel sets
        /// Chapter to null instead of throwing.
        /// </summary>
        IDraggableGroupItem IDraggableItem.Group
        {
            get { return Chapter; }
            set { Chapter = value as ManualChapterViewModel; }
        }

        #endregion

        public override string ToString()
        {
            return $"Guide: {Title}";
        }

        /// <summary>
        /// Raises change events for both time properties without changing their values, so bindings
        /// that show them re-read and re-format them.
        /// </summary>
        public void RefreshTime()
        {
            RaisePropertyChanged(() => CreatedAt);
            RaisePropertyChanged(() => ModifiedAt);
        }
    }
}
