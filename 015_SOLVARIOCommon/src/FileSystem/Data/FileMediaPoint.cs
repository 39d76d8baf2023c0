using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [Serializable]
    public class FileMediaPoint
    {
        public FileMediaPoint()
        {
        }

        public FileMediaPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        [XmlAttribute("x")]
        public int X { get; set; }

        [XmlAttribute("y")]
        public int Y { get; set; }
    }
}
