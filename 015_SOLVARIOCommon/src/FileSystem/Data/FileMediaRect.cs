/*
 * Integer rectangle stored as x, y, width and height attributes of its element.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [Serializable]
    public class FileMediaRect
    {
        public FileMediaRect()
        {
        }

        /// <summary>
        /// Copies the X, Y, Width and Height of the given point and size through the four-integer
        /// constructor.
        /// </summary>
        public FileMediaRect(FileMediaPoint location, FileMediaSize size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public FileMediaRect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        [XmlAttribute("x")]
        public int X { get; set; }

        [XmlAttribute("y")]
        public int Y { get; set; }

        [XmlAttribute("width")]
        public int Width { get; set; }

        [XmlAttribute("height")]
        public int Height { get; set; }
    }
}
