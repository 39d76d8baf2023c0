/*
 * Abstract base for version 3 export templates; the seven XmlInclude attributes let XmlSerializer
 * read and write any of these formats through this base type.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlInclude(typeof(FileV3HtmlTemplate))]
    [XmlInclude(typeof(FileV3XmlTemplate))]
    [XmlInclude(typeof(FileV3ConfluenceTemplate))]
    [XmlInclude(typeof(FileV3DitaTemplate))]
    [XmlInclude(typeof(FileV3PdfTemplate))]
    [XmlInclude(typeof(FileV3WordTemplate))]
    [XmlInclude(typeof(FileV3WordPressTemplate))]
    public abstract class FileV3Template : FileTemplateBase
    {
    }
}
