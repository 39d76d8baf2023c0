using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SOLVARIO.Controls;

namespace SOLVARIO.Core.Helpers
{
    /// <summary>
    /// XML root of saved drawings: the saved form of each shape, in drawing order.
    /// </summary>
    [XmlRoot("Graphics")]
    public class SerializationHelper
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to read a saved file back.
        /// </summary>
        public SerializationHelper()
        {
        }

        /// <summary>
        /// Keeps the order of the list, so shapes load back in the order they were drawn.
        /// </summary>
        public SerializationHelper(IList<GraphicsBase> graphics)
        {
            Graphics = graphics.Select(g => g.CreateSerializedObject()).ToArray();
        }

        /// <summary>
        /// Every saved shape type must be listed here, or XmlSerializer cannot write or read an
        /// array that holds it.
        /// </summary>
        [XmlArrayItem(typeof(PropertiesGraphicsEllipse))]
        [XmlArrayItem(typeof(PropertiesGraphicsImage))]
        [XmlArrayItem(typeof(PropertiesGraphicsLine))]
        [XmlArrayItem(typeof(PropertiesGraphicsPolyLine))]
        [XmlArrayItem(typeof(PropertiesGraphicsRectangle))]
        [XmlArrayItem(typeof(PropertiesGraphicsRoundedRectangle))]
        [XmlArrayItem(typeof(PropertiesGraphicsSequence))]
        [XmlArrayItem(typeof(PropertiesGraphicsText))]
        [XmlArrayItem(typeof(PropertiesGraphicsBlur))]
        public PropertiesGraphicsBase[] Graphics { get; set; }
    }
}
