/*
 * XML elements of a V1 document: header info with title, abstract and author, and per-item title,
 * description, media file name, cursor and annotations.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
	using System.Xml.Serialization;

	public class DocumentFileV1Info
	{
		[XmlElement("title")]
		public string Title { get; set; }

		[XmlElement("abstract")]
		public string Description { get; set; }

		[XmlElement("author")]
		public string Author { get; set; }
	}

	public class DocumentFileV1Item
	{
		[XmlElement("title")]
		public string Title { get; set; }

		[XmlElement("description")]
		public string Description { get; set; }

		[XmlElement("filename")]
		public string MediaPath { get; set; }

		[XmlElement("cursor")]
		public string Cursor { get; set; }

		/// <summary>
		/// XmlElement on an array writes each annotation as its own annotations element, with no
		/// wrapper element.
		/// </summary>
		[XmlElement("annotations")]
		public PropertiesGraphicsBase[] Annotations { get; set; }
	}
}
