/*
 * Converts objects to and from XML strings with XmlSerializer, building a serializer for type T on
 * every call; a string made by ToXml<T> can be read back with FromXml<T> for the same T.
 */
using System.IO;
using System.Xml.Serialization;

namespace SOLVARIO.Common
{
    public class XmlSerializationHelper
    {
        public static string ToXml<T>(T content)
        {
            using (StringWriter textWriter = new StringWriter())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(textWriter, content);

                return textWriter.ToString();
            }
        }

        public static T FromXml<T>(string xmlContent)
        {
            using (StringReader textReader = new StringReader(xmlContent))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(T));
                return (T)deserializer.Deserialize(textReader);
            }
        }
    }
}
