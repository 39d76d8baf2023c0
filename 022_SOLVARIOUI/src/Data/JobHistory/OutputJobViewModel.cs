/*
 * Observable view model for one output job, holding its state, output path and start/completion
 * times. Every property except JobId raises change notifications through MvvmLight's Set. Unlike
 * JobHistoryItemViewModel, it holds no child jobs.
 */
using System;
using GalaSoft.MvvmLight;
using SOLVARIO.Common.Job;

namespace SOLVARIO.UI.Data.JobHistory
{
    public class OutputJobViewModel : ObservableObject
    {
        private JobState _jobState;
        private bool _isJobsExpanded;
        private string _outputPath;
        private DateTime? _startedAt;
        private DateTime? _completedAt;
        private bool _isFirst;

        /// <summary>
        /// The job id is fixed at construction. Its setter is protected, so only subclasses can
        /// change it.
        /// </summary>
        public OutputJobViewModel( Guid jobId )
        {
            JobId = jobId;
        }

        /// <summary>
        /// This property raises no change notification.
        /// </summary>
        public Guid JobId { get; protected set; }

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
