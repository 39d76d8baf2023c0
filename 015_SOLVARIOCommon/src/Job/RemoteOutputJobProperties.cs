/*
 * Output-job settings with a remote target path fixed at construction.
 */
namespace SOLVARIO.Common.Job
{
    public class RemoteOutputJobProperties : OutputJobProperties
    {
        public RemoteOutputJobProperties(string outputPath)
        {
            OutputPath = outputPath;
        }

        public string OutputPath { get; protected set; }
    }
}
