/*
 * Describes a workspace document and the references that point into and at it. FileV3Workspace is
 * written under the root element "document". It lists single articles and manuals by title,
 * relative path and modification time, keeps the folder for each kind as an element, and holds the
 * service accounts. FileV3WorkspaceReference points the other way: the application data file uses
 * it to list workspace files, each with an IsCurrent flag.
 */
using System;
using System.Xml.Serialization;
using SOLVARIO.Common.PDSettings;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlType("workspaceV3")]
    [XmlRoot("document")]
    public class FileV3Workspace : FileV3Base
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3Workspace()
        {
        }

        /// <summary>
        /// Arguments are stored as given with no checks; metadata and rootDir go to FileV3Base.
        /// </summary>
        public FileV3Workspace(
            string name,
            string singlesDir,
            string manualsDir,
            FileV3WorkspaceArticleReference[] singles,
            FileV3WorkspaceManualReference[] manuals,
            FileV3ServiceAccount[] accounts,
            FileV3Metadata metadata,
            string rootDir)
            : base(metadata, rootDir)
        {
            Name = name;
            SinglesDir = singlesDir;
            ManualsDir = manualsDir;
            Singles = singles;
            Manuals = manuals;
            Accounts = accounts;
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlArray("singles"), XmlArrayItem("article")]
        public FileV3WorkspaceArticleReference[] Singles { get; set; }

        [XmlArray("manuals"), XmlArrayItem("manual")]
        public FileV3WorkspaceManualReference[] Manuals
        {
            get;
            set;
        }

        /// <summary>
        /// Declared as the abstract base, so each "account" element carries xsi:type naming its
        /// subclass; serializing a subclass absent from the XmlInclude list on FileV3ServiceAccount
        /// throws.
        /// </summary>
        [XmlArray("accounts"), XmlArrayItem("account")]
        public FileV3ServiceAccount[] Accounts { get; set; }

        [XmlElement("singlesDir")]
        public string SinglesDir { get; set; }

        [XmlElement("manualsDir")]
        public string ManualsDir { get; set; }
    }

    /// <summary>
    /// Single article listed in the workspace; RelativePath is written under the attribute name
    /// "path", and nothing here resolves it against SinglesDir or the root directory.
    /// </summary>
    public class FileV3WorkspaceArticleReference
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3WorkspaceArticleReference()
        {
        }

        public FileV3WorkspaceArticleReference(string title, string relativePath, DateTime modifiedAt)
        {
            Title = title;
            RelativePath = relativePath;
            ModifiedAt = modifiedAt;
        }

        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlAttribute("path")]
        public string RelativePath { get; set; }

        [XmlAttribute("modifiedAt")]
        public DateTime ModifiedAt { get; set; }
    }

    /// <summary>
    /// Manual entry with the same three attributes as an article entry; its element name "manual"
    /// comes from the Manuals array.
    /// </summary>
    public class FileV3WorkspaceManualReference
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3WorkspaceManualReference()
        {
        }

        public FileV3WorkspaceManualReference(string title, string relativePath, DateTime modifiedAt)
        {
            Title = title;
            RelativePath = relativePath;
            ModifiedAt = modifiedAt;
        }

        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlAttribute("path")]
        public string RelativePath { get; set; }

        [XmlAttribute("modifiedAt")]
        public DateTime ModifiedAt { get; set; }
    }

    /// <summary>
    /// Entry in FileV3AppData.Workspaces; IsCurrent is a plain flag, so several entries or none can
    /// be marked current.
    /// </summary>
    public class FileV3WorkspaceReference
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3WorkspaceReference()
        {
        }

        public FileV3WorkspaceReference(
            string title,
            string relativePath,
            bool isCurrent,
            DateTime modifiedAt)
        {
            Title = title;
            RelativePath = relativePath;
            IsCurrent = isCurrent;
            ModifiedAt = modifiedAt;
        }

        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlAttribute("path")]
        public string RelativePath { get; set; }

        [XmlAttribute("isCurrent")]
        public bool IsCurrent { get; set; }

        [XmlAttribute("modifiedAt")]
        public DateTime ModifiedAt { get; set; }
    }
}
