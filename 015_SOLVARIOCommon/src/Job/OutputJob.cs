/*
 * Output-job base that repeats JobBase's start logic and adds a private temporary directory for
 * each run. The directory is created before the Preparation state and deleted in a finally block,
 * whether the job completes or fails. Subclasses write their intermediate files to
 * _outputJobTempDir from inside DoJobInternal.
 */
namespace SOLVARIO.Common.Job
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    #endregion

    public abstract class OutputJob : JobBase
    {
        #region Fields

        /// <summary>
        /// Only valid while a run is active, because the directory is deleted when the run ends.
        /// </summary>
        protected string _outputJobTempDir;

        #endregion

        #region Constructors

        protected OutputJob(OutputJobProperties properties)
        {
            Properties = properties;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set by the Local or Remote subclass constructor.
        /// </summary>
        public OutputJobType OutputJobType { get; protected set; }

        public OutputJobProperties Properties { get; protected set; }

        #endregion

        #region Virtual Methods

        public override Task<JobPackage> StartAsync()
        {
            return StartAsync(null);
        }

        /// <summary>
        /// Uses the same start rule as JobBase: a new start is refused unless the job has never
        /// started or was cancelled, and no earlier task is still running.
        /// </summary>
        public override Task<JobPackage> StartAsync(object data)
        {
            if ((JobState != JobState.NotStarted && JobState != JobState.Cancelled)
                || (_runningTask != null && !_runningTask.IsCompleted))
            {
                throw new InvalidOperationException("Job can be used only once.");
            }

            _cancellationToken = new CancellationTokenSource();

            _runningTask = Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        _outputJobTempDir = PDEnvironment.GetRandomPath();
                        
                        // Clears any existing directory at that path, so every run starts with an
                        // empty folder.
                        if (Directory.Exists(_outputJobTempDir))
                        {
                            Directory.Delete(_outputJobTempDir, true);
                        }

                        // Errors creating the directory go to the catch block and mark the job
                        // Failed before Preparation is reached.
                        Directory.CreateDirectory(_outputJobTempDir);
                        
                        StartedAt = DateTime.UtcNow;
                        ChangeJobState(Job.JobState.Preparation);

                        var result = DoJobInternal(data);

                        CompletedAt = DateTime.UtcNow;
                        ResultPackage = result;
                        ChangeJobState(Job.JobState.Completed);

                        return result;
                    }
                    catch (Exception ex)
                    {
                        PDLog.Error(ex, "Cannot complete job");
                        ChangeJobState(Job.JobState.Failed, "Failed");

                        throw;
                    }
                    finally
                    {
                        // Deletion errors are ignored, so they cannot replace the job's result or
                        // its original exception.
                        try
                        {
                            Directory.Delete(_outputJobTempDir, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                },
                _cancellationToken.Token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);

            return _runningTask;
        }

        #endregion
    }
}
