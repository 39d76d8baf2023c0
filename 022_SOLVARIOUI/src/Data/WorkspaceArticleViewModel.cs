/*
 * Represents an article in the workspace list with its title, file path and last-modified time,
 * plus a text label grouping that time into Today, Yesterday, Over the past week or Earlier.
 * RefreshTime recomputes the label against the current clock, so it must be called again as days
 * pass or after ModifiedAt changes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;

namespace SOLVARIO.UI.Data
{
    public class WorkspaceArticleViewModel : ObservableObject, ITimeAwareViewModel
    {
        #region Private

        private string _title;
        private DateTime _modifiedAt;
        private string _modifiedAtText;

        #endregion

        /// <summary>
        /// Fields are set directly; RefreshTime then fills ModifiedAtText so the label is never
        /// unset after construction.
        /// </summary>
        public WorkspaceArticleViewModel(string title, DateTime modifiedAt, string originalFilePath)
        {
            _title = title;
            _modifiedAt = modifiedAt;
            OriginalFilePath = originalFilePath;
            RefreshTime();
        }

        #region Public Properties

        public string Title
        {
            get { return _title; }
            set { Set("Title", ref _title, value); }
        }

        public DateTime ModifiedAt
        {
            get { return _modifiedAt; }
            set { Set("ModifiedAt", ref _modifiedAt, value); }
        }
        public string ModifiedAtText
        {
            get { return _modifiedAtText; }
            set { Set("ModifiedAtText", ref _modifiedAtText, value); }
        }

        public string OriginalFilePath { get; set; }

        #region ITimeAwareViewModel

        /// <summary>
        /// Setting ModifiedAt does not update the label by itself; callers must invoke this.
        /// </summary>
        public void RefreshTime()
        {
            // Notifies for ModifiedAt even when unchanged, so time-based bindings re-evaluate.
            RaisePropertyChanged(() => ModifiedAt);
            DateTime now = DateTime.Now;
            // Compares calendar dates in local time; a value of Unspecified kind is treated as UTC
            // by ToLocalTime.
            DateTime modifiedAt = ModifiedAt.ToLocalTime();
            // Checks run from newest to oldest, so the first match wins. For a date today or later
            // the label is Today; 1 day ago gives Yesterday (that day plus 1 reaches today); 5
            // days ago gives Over the past week (plus 7 passes today); 8 days ago gives Earlier
            // (plus 7 is still yesterday).
            if (modifiedAt.Date >= now.Date)
            {
                ModifiedAtText = "Today";
            }
            else if (modifiedAt.Date.AddDays(1) >= now.Date)
            {
                ModifiedAtText = "Yesterday";
            }
            else if (modifiedAt.Date.AddDays(7) >= now.Date)
            {
                ModifiedAtText = "Over the past week";
            }
            else
            {
                ModifiedAtText = "Earlier";
            }
        }

        #endregion

        #endregion
    }
}
