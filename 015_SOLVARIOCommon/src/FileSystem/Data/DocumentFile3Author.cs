/*
 * Carries an author's name, which XmlSerializer reads and writes as a "name" element.
 */
using System.Xml.Serialization;
using System.Linq.Expressions;

namespace SOLVARIO.Common.FileSystem.Data
{
    public class DocumentFile3Author
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor, and declaring the name
        /// constructor removes the implicit one.
        /// </summary>
        public DocumentFile3Author()
        {
        }

        public DocumentFile3Author(string name)
        {
            Name = name;
        }

        [XmlElement("name")]
        public string Name { get; set; }
    }
}
