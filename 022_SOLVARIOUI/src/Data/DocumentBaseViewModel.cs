/*
 * Base for documents that tracks a last-modified time together with a coarse label for it, the
 * file location and the metadata. The constructor stores the time and then calls RefreshTime,
 * which computes ModifiedAtText. Assigning ModifiedAt later leaves the label unchanged until
 * RefreshTime is called again.
 */
using System;
using GalaSoft.MvvmLight;
using SOLVARIO.Common.Data;

namespace SOLVARIO.UI.Data
{
    public class DocumentBaseViewModel : ObservableObject, ITimeAwareViewModel
    {
        private DateTime _modifiedAt;
        private string _modifiedAtText;
        private string _originalFilePath;
        private string _rootDir;

        public DocumentBaseViewModel(DateTime modifiedAt, string originalFilePath)
        {
            _originalFilePath = originalFilePath;
            _modifiedAt = modifiedAt;
            // Must come after the field assignments, since RefreshTime reads ModifiedAt.
            this.RefreshTime();
        }

        public DateTime ModifiedAt
        {
            get { return _modifiedAt; }
            set
            {
                this.Set("ModifiedAt", ref _modifiedAt, value);
            }
        }

        public string ModifiedAtText
        {
            get { return _modifiedAtText; }
            set
            {
               this.Set("ModifiedAtText", ref _modifiedAtText, value);
            }
        }

        /// <summary>
        /// Full path to the article file. Can be in temp forlder if article wasn't saved.  
        /// </summary>
        public string OriginalFilePath
        {
            get { return _originalFilePath; }
            set
            {
                this.Set("OriginalFilePath", ref _originalFilePath, value);
            }
        }

        /// <summary>
        /// Computed on each read, so any non-empty path counts, a temporary one included.
        /// </summary>
        public bool IsSaved
        {
            get { return !String.IsNullOrEmpty(OriginalFilePath); }
        }

        public string RootDir
        {
            get { return _rootDir; }
            set
            {
                this.Set("RootDir", ref _rootDir, value);
            }
        }

        public DocumentMetadata Metadata { get; set; }

        /// <summary>
        /// Raises ModifiedAt so bound views re-read it, then places the local date into day buckets
        /// relative to today. Example: modified on the 10th with today the 12th gives 10+1=11 &lt;
        /// 12 and 10+7=17 ≥ 12, so the label is "Over the past week". A future date counts as
        /// Today.
        /// </summary>
        public void RefreshTime()
        {
            RaisePropertyChanged("ModifiedAt"); 
            var currentDate = DateTime.Now;
            // ToLocalTime treats a value of Unspecified kind as UTC and returns a Local value
            // unchanged.
            var modifiedDate = ModifiedAt.ToLocalTime();
            if (modifiedDate.Date >= currentDate.Date)
            {
                ModifiedAtText = "Today";
            }
            else if (modifiedDate.Date.AddDays(1) >= currentDate.Date)
            {
                ModifiedAtText = "Yesterday";
            }
            else if (modifiedDate.Date.AddDays(7) >= currentDate.Date)
            {
                ModifiedAtText = "Over the past week";
            }
            else
            {
                ModifiedAtText = "Earlier"; 
            }
        }
    }
}
