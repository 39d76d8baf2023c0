/*
 * Local result consisting of a single output file path.
 */
namespace SOLVARIO.Common.Job
{
    using System.Runtime.Serialization;

    [DataContract]
    public class SingleFileLocalPackage : LocalOutputPackage
    {
        public SingleFileLocalPackage(string filePath)
        {
            FilePath = filePath;
        }

        [DataMember]
        public string FilePath { get; protected set; }
    }
}
