/*
 * Holds an image path with its width and height, which XmlSerializer writes as imagePath, width
 * and height elements; the empty constructor lets the serializer create instances.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
    public class OutputArticleV2Image
	{
		public OutputArticleV2Image()
		{
		}

        public OutputArticleV2Image(string imagePath, double width, double height)
        {
            ImagePath = imagePath;
            Width = width;
            Height = height;
        }

        [XmlElement("imagePath")]
		public string ImagePath { get; set; }

		[XmlElement("width")]
		public double Width { get; set; }

		[XmlElement("height")]
		public double Height { get; set; }
    }
}
