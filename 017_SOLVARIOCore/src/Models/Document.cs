using System;
using System.Collections.Generic;

namespace SOLVARIO.Core.Models
{
	/// <summary>
	/// Represents default document. Document is a root object that defines whole documentation
	/// </summary>
	public class Document
	{
		public Document()
		{
			// New documents always start as Version2. The setter is protected, so outside code
			// cannot change it later.
			Version = DocumentVersion.Version2;
			Options = new DocumentOptions();
		}
		/// <summary>
    /// List of sections in document
    /// </summary>
		public Section[] Sections { get; set; }


        /// <summary>
        /// Created in the constructor, so a new document never has null options.
        /// </summary>
        public DocumentOptions Options { get; set; }

        /// <summary>
		/// Version of document
		/// </summary>
		public DocumentVersion Version
		{
			get;
			protected set;
		}

        public string Name { get; set; }
        public string Path { get; set; }
	}

    /// <summary>
    /// Document metadata. The same type is shared by Document and ExportedDocument.
    /// </summary>
    public class DocumentOptions
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string AuthorName { get; set; }
        public DateTime LastChangedAt { get; set; }
    }
    
	/// <summary>
	/// A section with a null or empty title counts as the default section.
	/// </summary>
	public class Section
	{
		/// <summary>
		/// Returns true if section has no title
		/// </summary>
		public bool IsDefault
		{
			get { return string.IsNullOrEmpty(Title); }
		}

		/// <summary>
		/// Description of section
		/// </summary>
		public string Title
		{
			get;
			set;
		}

		/// <summary>
		/// List of all slides in section
		/// </summary>
		public Slide[] Slides
		{
			get;
			set;
		}
	}
}
