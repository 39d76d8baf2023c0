/*
 * Observable view model for one job history entry. Settable state goes through MvvmLight's Set,
 * which raises change notifications. Jobs holds child entries of the same type, so entries can
 * form a tree that IsJobsExpanded controls in the view.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using SOLVARIO.Common.Job;

namespace SOLVARIO.UI.Data.JobHistory
{
    public class JobHistoryItemViewModel : ObservableObject
    {
        private JobState _jobState;
        private bool _isJobsExpanded;
        private ObservableCollection<JobHistoryItemViewModel> _jobs;
        private string _outputPath;
        private DateTime? _startedAt;
        private DateTime? _completedAt;
        private bool _isFirst;

        public JobHistoryItemViewModel()
        {
            // Jobs starts as an empty collection, so it is not null unless someone assigns null to
            // it.
            Jobs = new ObservableCollection<JobHistoryItemViewModel>();
        }

        /// <summary>
        /// JobId and ScopeId are plain auto-properties and raise no change notification when they
        /// change.
        /// </summary>
        public Guid JobId { get; set; }
        public Guid ScopeId { get; set; }

        public JobState JobState
        {
            get => _jobState;
            set => Set( () => JobState, ref _jobState, value );
        }

        public bool IsJobsExpanded
        {
            get => _isJobsExpanded;
            set => Set( () => IsJobsExpanded, ref _isJobsExpanded, value );
        }

        public ObservableCollection<JobHistoryItemViewModel> Jobs
        {
            get => _jobs;
            // Replacing the whole collection notifies listeners of Jobs. Adding or removing items
            // is reported by the collection itself.
            set => Set( () => Jobs, ref _jobs, value );
        }
        
        public string OutputPath
        {
            get => _outputPath;
            set => Set( () => OutputPath, ref _outputPath, value );
        }

        public DateTime? StartedAt
        {
            get => _startedAt;
            set => Set( () => StartedAt, ref _startedAt, value );
        }

        public DateTime? CompletedAt
        {
            get => _completedAt;
            set => Set( () => CompletedAt, ref _completedAt, value );
        }

        public bool IsFirst
        {
            get => _isFirst;
            set => Set( () => IsFirst, ref _isFirst, value );
        }
    }
}
