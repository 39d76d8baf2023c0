/*
 * A wrapper type that lets XmlSerializer read a list of annotation shapes of mixed concrete types
 * under a Graphics root element.
 */
using System.Xml.Serialization;
namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlRoot("Graphics")]
    public class SerializationHelper
    {
        private PropertiesGraphicsBase[] graphics;
        /// <summary>
        /// Each XmlArrayItem registers one concrete shape, named after its type, that may appear in
        /// the list; a shape not registered here cannot be read. The nine listed here match the
        /// types that ToMediaDrawing accepts.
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
        public PropertiesGraphicsBase[] Graphics
        {
            get { return graphics; }
            set { graphics = value; }
        }
    }
}
