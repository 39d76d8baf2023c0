using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;

namespace SOLVARIO.Core.Models
{
	/// <summary>
	/// Mirrors Document, but holds exported slides with rendered image paths. No constructor is
	/// defined, so Version stays at its default value.
	/// </summary>
	public class ExportedDocument
	{
		/// <summary>
		/// List of sections in document
		/// </summary>
		public ExportedSection[] Sections { get; set; }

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
	/// Same structure as Section, but over exported slides.
	/// </summary>
	public class ExportedSection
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
		public ExportedSlide[] Slides
		{
			get;
			set;
		}
	}
}
