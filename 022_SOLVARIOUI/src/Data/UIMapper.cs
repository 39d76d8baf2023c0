/*
 * Copies an OutputJob's state, start and completion times and output path into an
 * OutputJobViewModel. One overload creates a new view model from the job's Id and then delegates
 * to the other, which fills a given view model.
 */
using SOLVARIO.Common.Job;
using SOLVARIO.UI.Data.JobHistory;

namespace SOLVARIO.UI.Data
{
    public static class UIMapper
    {
        public static OutputJobViewModel ToViewModel(this OutputJob job)
        {

            OutputJobViewModel jobVM =  new OutputJobViewModel(job.Id);
            ToViewModel(job, jobVM);
            return jobVM;
        }

        public static void ToViewModel(this OutputJob job, OutputJobViewModel jobVM)
        {
            string path;
            // The path is resolved first, so an unsupported job type throws before any view model
            // field is written. Properties must be of the class that matches the job type, or the
            // cast fails.
            if (job.OutputJobType == OutputJobType.Local)
            {
                path = ((LocalOutputJobProperties)(job.Properties)).OutputPath;
            }
            else if (job.OutputJobType == OutputJobType.Remote)
            {
                path = ((RemoteOutputJobProperties)job.Properties).OutputPath;
            }
            else
            {
                throw new System.NotSupportedException("Unsupported output job type");
            }
            jobVM.JobState = job.JobState;
            jobVM.StartedAt = job.StartedAt;
            jobVM.CompletedAt = job.CompletedAt;
            jobVM.OutputPath = path;
        }

    }
}
