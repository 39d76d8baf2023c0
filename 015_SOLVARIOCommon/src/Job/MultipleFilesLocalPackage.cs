/*
 * Local result made of a directory, a primary file and any further files.
 */
namespace SOLVARIO.Common.Job
{
    using System.Runtime.Serialization;

    [DataContract]
    public class MultipleFilesLocalPackage : LocalOutputPackage
    {
        #region Constructors

        public MultipleFilesLocalPackage(string directory, string primaryFile, string[] additionalFiles)
        {
            Directory = directory;
            PrimaryFile = primaryFile;
            // A null list of additional files becomes an empty array, so Assets is never null
            // after construction.
            Assets = additionalFiles ?? new string[0];
        }

        #endregion

        #region Properties

        [DataMember]
        public string Directory { get; protected set; }

        [DataMember]
        public string PrimaryFile { get; protected set; }

        [DataMember]
        public string[] Assets { get; protected set; }
        #endregion
    }
}
