/*
 * Drawing item that stores an image: the raw bytes are written as base64 text in an "imageSource"
 * element beside its rect.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlType("image")]
    [Serializable]
    public class FileV3MediaDrawingImage : FileV3MediaDrawingBase
    {
        public FileV3MediaDrawingImage()
        {
        }

        public FileV3MediaDrawingImage(byte[] imageSource, FileMediaRect rect)
        {
            ImageSource = imageSource;
            Rect = rect;
        }

        [XmlIgnore]
        public byte[] ImageSource { get; set; }

        /// <summary>
        /// Example: the bytes 1, 2, 3 become "AQID" on write and decode back to the same three
        /// bytes on read.
        /// </summary>
        [XmlElement("imageSource")]
        public string ImageSourceBase64
        {
            get { return Convert.ToBase64String(ImageSource); }
            set { ImageSource = Convert.FromBase64String(value); }
        }

        [XmlElement("rect")]
        public FileMediaRect Rect { get; set; }
    }
}
