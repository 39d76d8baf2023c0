/*
 * Document metadata that passes title and version to DocumentFileMetadata and adds the document
 * type, written as the "type" attribute.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlType("metadataV3")]
    public class FileV3Metadata : DocumentFileMetadata
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3Metadata()
        {
        }

        public FileV3Metadata(
            string title,
            DocumentFileV3Type type,
            Version version) : base(title, version)
        {
            Type = type;
        }

        [XmlAttribute("type")]
        public DocumentFileV3Type Type { get; set; }
    }
}
