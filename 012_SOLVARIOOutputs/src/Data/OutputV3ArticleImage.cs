/*
 * Image reference inside a step: a path, written as the imagePath element even though the property
 * is named RelativePath, plus width and height values.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
	public class OutputV3ArticleImage
	{
		[Obsolete("You don't look like a serializer", true)]
		public OutputV3ArticleImage()
		{
		}

		public OutputV3ArticleImage(string relativePath, double width, double height)
		{
			RelativePath = relativePath;
			Width = width;
			Height = height;
		}

		[XmlElement("imagePath")]
		public string RelativePath { get; set; }

		[XmlElement("width")]
		public double Width { get; set; }

		[XmlElement("height")]
		public double Height { get; set; }
	}
}
