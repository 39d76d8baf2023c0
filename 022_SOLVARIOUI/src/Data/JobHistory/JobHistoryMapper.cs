/*
 * Extension methods that copy a JobHistoryEntry into a JobHistoryItemViewModel.
 */
using SOLVARIO.Common.Data.JobHistory;

namespace SOLVARIO.UI.Data.JobHistory
{
    public static class JobHistoryMapper
    {
        public static JobHistoryItemViewModel ToUI( this JobHistoryEntry jobHistory )
        {
            var result = new JobHistoryItemViewModel();

            ToUI( jobHistory, result );

            return result;
        }

        /// <summary>
        /// Overwrites six fields on an existing view model. Jobs, IsJobsExpanded and IsFirst are
        /// left untouched, so existing items can be refreshed in place.
        /// </summary>
        public static void ToUI( this JobHistoryEntry jobHistory, JobHistoryItemViewModel uiJobHistory )
        {
            uiJobHistory.JobId = jobHistory.Id;
            uiJobHistory.JobState = jobHistory.JobState;
            uiJobHistory.ScopeId = jobHistory.ScopeId;
            uiJobHistory.StartedAt = jobHistory.StartedAt;
            uiJobHistory.CompletedAt = jobHistory.CompletedAt;
            uiJobHistory.OutputPath = jobHistory.OutputPath;
        }
    }
}
