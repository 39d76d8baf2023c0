/*
 * Abstract base for version-3 document files that XmlSerializer reads and writes under a
 * "document" root, with the listed subclasses included so their instances serialize
 * polymorphically.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlRoot(ElementName = "document")]
    [XmlType(TypeName = "fileV3")]
    [XmlInclude(typeof(DocumentFileV3Article))]
    [XmlInclude(typeof(DocumentFileV3Manual))]
    [XmlInclude(typeof(DocumentFileV3ManualPackage))]
    [XmlInclude(typeof(FileV3Workspace))]
    [XmlInclude(typeof(FileV3AppData))]
    public abstract class FileV3Base : DocumentFileBase
    {
        /// <summary>
        /// Lets subclasses offer the parameterless constructor XmlSerializer needs when
        /// deserializing.
        /// </summary>
        protected FileV3Base()
        {
        }

        protected FileV3Base(FileV3Metadata metadata, string rootDir)
            : base(metadata, rootDir) { }
    }
}
