using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    /// <summary>
    /// Формат документа версии 1.0 для сохранения в XML
    /// </summary>
    [XmlRoot("root")]
    public class DocumentFileV1 : DocumentFileBase
    {
        /// <summary>
        /// Страницы документа
        /// </summary>
        [XmlArray, XmlArrayItem("item")]
        public DocumentFileV1Item[] Items { get; set; }

        /// <summary>
        /// Информация о документе
        /// </summary>
        [XmlElement("document")]
        public DocumentFileV1Info Info { get; set; }
    }
}
