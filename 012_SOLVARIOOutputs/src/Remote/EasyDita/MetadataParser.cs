/*
 * Returns the id attribute of the XML response's root element.
 */
using System.Xml.Linq;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class MetadataParser : IResponseParser<string>
    {
        public string InterpretResponse(string responseData)
        {
            return XElement.Parse(responseData).Attribute("id").Value;
        }
    }
}
