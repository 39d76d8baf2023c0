/*
 * Result of a local export that writes a primary file plus extra files into one directory.
 */
namespace SOLVARIO.Outputs.Local
{
    public class MultipleFilesLocalPackage : LocalFilesPackage
    {
        public MultipleFilesLocalPackage(string directory, string primaryFile, string[] additionalFiles)
        {
            Directory = directory;
            PrimaryFile = primaryFile;
            // A null list becomes an empty array, so readers get an empty array from this
            // constructor rather than null.
            AdditionalFiles = additionalFiles ?? new string[] { };
        }

        public string Directory { get; protected set; }
        public string PrimaryFile { get; protected set; }
        public string[] AdditionalFiles { get; protected set; }
    }
}
