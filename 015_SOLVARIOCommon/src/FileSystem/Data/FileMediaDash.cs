using System;
using System.Globalization;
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
        /// when reading, and numbers use the invariant culture (the current culture is accepted when reading).
        /// </summary>
        [XmlAttribute("dashes")]
        public string DashesString
        {
            get
            {
                // Throws if Dashes is null, which is the state after the parameterless
                // constructor.
                return string.Join(";", Dashes.Select(d => d.ToString("R", CultureInfo.InvariantCulture)));
            }
            set
            {
                var stringDashes = value.Split(new[]{";"}, StringSplitOptions.RemoveEmptyEntries);
                Dashes = stringDashes.Select(ParseDash).ToArray();
            }
        }

        private static double ParseDash(string s)
        {
            double result;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : double.Parse(s);
        }

        [XmlAttribute("offset")]
        public double Offset { get; set; }
    }
}
