/*
 * XML metadata root holding a title and a version; the version crosses serialization as text
 * through VersionString.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
	using System;
	using System.Xml.Serialization;

	[XmlRoot("metadata")]
	[XmlInclude(typeof(FileV3Metadata))]
	public class DocumentFileMetadata
	{
		[XmlElement("title")]
		public string Title { get; set; }

		[Obsolete("You don't look like a serializer", true)]
		public DocumentFileMetadata()
		{
		}

		public DocumentFileMetadata(string title, Version version)
		{
			Title = title;
			Version = version;
		}

		[XmlIgnore]
		public Version Version { get; set; }

		/// <summary>
		/// Writing needs a non-null Version; reading parses text such as "2.1" into Version 2.1 and
		/// throws on malformed text.
		/// </summary>
		[XmlElement("version")]
		public string VersionString
		{
			get { return Version.ToString(); }
			set { Version = new Version(value); }
		}
	}
}
