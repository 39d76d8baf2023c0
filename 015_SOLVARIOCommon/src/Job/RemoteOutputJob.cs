/*
 * Base for jobs whose output goes to a remote target. It marks the job type Remote, exposes typed
 * properties, and routes the job body to DoJob.
 */
namespace SOLVARIO.Common.Job
{
    public abstract class RemoteOutputJob<TOutputProperties> : OutputJob
        where TOutputProperties : RemoteOutputJobProperties
    {
        protected abstract RemoteOutputPackage DoJob(object data);

        protected RemoteOutputJob(TOutputProperties properties)
            : base(properties)
        {
            OutputJobType = OutputJobType.Remote;
        }

        public new TOutputProperties Properties
        {
            // The constructor only accepts TOutputProperties, so this cast holds unless a subclass
            // replaces base.Properties.
            get { return (TOutputProperties)base.Properties; }
        }

        protected override JobPackage DoJobInternal(object data)
        {
            return DoJob(data);
        }
    }
}
