/*
 * Base for jobs that write their output locally. It marks the job type Local, exposes the
 * properties with their concrete type, and routes the job body to DoJob.
 */
namespace SOLVARIO.Common.Job
{
    public abstract class LocalOutputJob<TOutputProperties> : OutputJob
        where TOutputProperties : LocalOutputJobProperties
    {
        protected abstract LocalOutputPackage DoJob(object data);

        protected LocalOutputJob(TOutputProperties properties)
            : base(properties)
        {
            OutputJobType = OutputJobType.Local;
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
