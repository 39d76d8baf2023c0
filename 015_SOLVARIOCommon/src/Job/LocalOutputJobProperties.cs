/*
 * Output-job settings with a local target path fixed at construction.
 */
namespace SOLVARIO.Common.Job
{
    public class LocalOutputJobProperties : OutputJobProperties
    {
        public LocalOutputJobProperties(string outputPath)
        {
            OutputPath = outputPath;
        }

        public string OutputPath { get; protected set; }
    }
}
