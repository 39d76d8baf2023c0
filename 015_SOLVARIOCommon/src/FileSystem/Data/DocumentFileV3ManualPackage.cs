/*
 * XML shape of a V3 manual package: a root document holding one manual reference and a list of
 * article references, each written as title and path attributes.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
	using System;
	using System.Xml.Serialization;

	[XmlRoot("document")]
    [XmlType("manualPackageV3")]
	public class DocumentFileV3ManualPackage: FileV3Base
	{
		/// <summary>
		/// Marked obsolete as an error, so ordinary code calling it does not compile; the
		/// parameterized constructor is the one to use.
		/// </summary>
		[Obsolete("You don't look like a serializer", true)]
		public DocumentFileV3ManualPackage()
		{
		}

		/// <summary>
		/// Manual and Articles are stored as given; metadata and the root directory go to
		/// FileV3Base.
		/// </summary>
		public DocumentFileV3ManualPackage(DocumentFileV3PackageItemReference manual, DocumentFileV3PackageItemReference[] articles, FileV3Metadata metadata, string rootDir) 
            : base(metadata, rootDir)
		{
			Articles = articles;
			Manual = manual;
		}

		[XmlElement("manual")]
		public DocumentFileV3PackageItemReference Manual { get; set; }

		[XmlArray("articles")]
		[XmlArrayItem("article")]
		public DocumentFileV3PackageItemReference[] Articles { get; set; }
	}

	public class DocumentFileV3PackageItemReference
	{
		[Obsolete("You don't look like a serializer", true)]
		public DocumentFileV3PackageItemReference()
		{
		}

		public DocumentFileV3PackageItemReference(string title, string path)
		{
			Title = title;
			Path = path;
		}

		[XmlAttribute("title")]
		public string Title { get; set; }

		[XmlAttribute("path")]
		public string Path { get; set; }
	}
}
