/*
 * Base for output documents written as XML, holding the document path and the root and assets
 * directories that derived constructors pass in.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
    public class OutputV3Document : OutputDocumentBase
    {
        [Obsolete("You don't look like a serializer", true)]
        public OutputV3Document()
        {
        }

        public OutputV3Document(string relativePath, string rootDir, string assetsDir)
        {
            RelativePath = relativePath;
            // Starts equal to RelativePath but is marked XmlIgnore, so it is never written and
            // stays null after deserialization unless code sets it afterwards.
            RelativeFileSystemPath = relativePath;
            RootDir = rootDir;
            AssetsDir = assetsDir;
        }

        [XmlElement("path")]
        public string RelativePath { get; set; }

        [XmlIgnore]
        public string RelativeFileSystemPath { get; set; }

        [XmlElement("rootDir")]
        public string RootDir { get; set; }

        [XmlElement("assetsDir")]
        public string AssetsDir { get; set; }
    }
}
