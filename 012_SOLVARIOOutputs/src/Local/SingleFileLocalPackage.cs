/*
 * Result of a local export that produces one file, given by its path.
 */
namespace SOLVARIO.Outputs.Local
{
    public class SingleFileLocalPackage : LocalFilesPackage
    {
        public SingleFileLocalPackage(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; protected set; }
    }
}
