using System;
using System.Linq;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [Serializable]
    public class FileMediaDash
    {
        public FileMediaDash()
        {
        }

        public FileMediaDash(double[] dashes, double offset)
        {
            Dashes = dashes;
            Offset = offset;
        }

        [XmlIgnore]
        public double[] Dashes { get; set; }

        /// <summary>
        /// Stored as numbers joined with ";", e.g. {4, 2} becomes "4;2". Empty items are dropped
        /// when reading, and parsing uses the current culture.
        /// </summary>
        [XmlAttribute("dashes")]
        public string DashesString
        {
            get
            {
                // Throws if Dashes is null, which is the state after the parameterless
                // constructor.
                return string.Join(";", Dashes);
            }
            set
            {
                var stringDashes = value.Split(new[]{";"}, StringSplitOptions.RemoveEmptyEntries);
                Dashes = stringDashes.Select(double.Parse).ToArray();
            }
        }

        [XmlAttribute("offset")]
        public double Offset { get; set; }
    }
}
