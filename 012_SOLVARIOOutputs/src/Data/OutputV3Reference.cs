/*
 * Common base for references: it holds the serialized path and a file-system path that is
 * XmlIgnore, so it is never written, and the constructor leaves it null.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
    public abstract class OutputV3Reference
    {
        [Obsolete("You don't look like a serializer", true)]
        protected OutputV3Reference()
        {
        }

        protected OutputV3Reference(string relativePath)
        {
            RelativePath = relativePath;
        }

        [XmlElement("path")]
        public string RelativePath { get; set; }

        [XmlIgnore]
        public string RelativeFileSystemPath { get; set; }
    }
}
