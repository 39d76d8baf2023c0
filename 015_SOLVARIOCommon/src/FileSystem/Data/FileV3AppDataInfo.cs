/*
 * Records the application version and first run time; the Version object stays out of the XML and
 * is written through a string proxy.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    public class FileV3AppDataInfo
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3AppDataInfo()
        {
        }

        public FileV3AppDataInfo(Version version, DateTime firstRunTime)
        {
            Version = version;
            FirstRunTime = firstRunTime;
        }

        [XmlIgnore]
        public Version Version { get; set; }

        /// <summary>
        /// Example: Version 1.2.3 is written as "1.2.3", and reading that text builds a new
        /// Version; text that Version cannot parse makes deserialization fail.
        /// </summary>
        [XmlAttribute("version")]
        public string VersionString
        {
            get { return Version.ToString(); }
            set { Version = new Version(value); }
        }

        [XmlAttribute("firstRunTime")]
        public DateTime FirstRunTime { get; set; }
    }
}
