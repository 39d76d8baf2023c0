/*
 * Holds a colour as four bytes and serialises it as the XML text of its element in the form
 * #AARRGGBB, with alpha first.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    /// <summary>
    /// Описывает формат строк цветов в файле
    /// Пример: "#ffd18d25"
    /// A, затем R, G, B в 16-ичной системе
    /// </summary>
    [Serializable]
    public class FileMediaColor
    {
        public FileMediaColor()
        {
        }

        public FileMediaColor(string value)
        {
            FromString(value);
        }

        /// <summary>
        /// Parameters come in red, green, blue, alpha order, unlike the alpha-first text form.
        /// </summary>
        public FileMediaColor(byte red, byte green, byte blue, byte alpha)
        {
            R = red;
            G = green;
            B = blue;
            A = alpha;
        }

        [XmlIgnore]
        public byte R { get; set; }

        [XmlIgnore]
        public byte G { get; set; }

        [XmlIgnore]
        public byte B { get; set; }

        [XmlIgnore]
        public byte A { get; set; }

        
        /// <summary>
        /// The four bytes are the only stored state; this text is parsed into them on read and
        /// rebuilt from them on write.
        /// </summary>
        [XmlText]
        public string Color
        {
            get { return ToString(); }
            set { FromString(value); }
        }

        public override string ToString()
        {
            return String.Format("#{0}{1}{2}{3}", A.ToString("X2"), R.ToString("X2"), G.ToString("X2"), B.ToString("X2"));
        }

        /// <summary>
        /// The first character is skipped unchecked and each pair of hex digits is parsed in turn;
        /// for #ffd18d25 this gives A=255, R=209, G=141, B=37. Input shorter than nine characters
        /// makes Substring throw, and non-hex digits make byte.Parse throw.
        /// </summary>
        protected void FromString(string value)
        {
            A = byte.Parse(value.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
            R = byte.Parse(value.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
            G = byte.Parse(value.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
            B = byte.Parse(value.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);
        }
    }
}
