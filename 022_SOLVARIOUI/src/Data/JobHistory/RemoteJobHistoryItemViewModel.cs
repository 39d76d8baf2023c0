/*
 * A JobHistoryItemViewModel subtype that adds no members of its own.
 */
using SOLVARIO.Common.Job;

namespace SOLVARIO.UI.Data.JobHistory
{
    public class RemoteJobHistoryItemViewModel : JobHistoryItemViewModel
    {
        public RemoteJobHistoryItemViewModel()
        {
        }

    }
}
