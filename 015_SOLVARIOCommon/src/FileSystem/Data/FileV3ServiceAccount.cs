/*
 * Abstract base for service accounts kept in a workspace: each has a Guid id and a name, and
 * subclasses turn values into strings and back through a CryptoJsonConverter. The XmlInclude list
 * names the subclasses XmlSerializer accepts where this base type is declared, and each such
 * element carries its concrete type in xsi:type.
 */
using System;
using System.Xml.Serialization;

using SOLVARIO.Common.PDSettings;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlInclude(typeof (FileV3ConfluenceAccount))]
    [XmlInclude(typeof (FileV3DropboxAccount))]
    [XmlInclude(typeof(FileV3EasyDitaAccount))]
    [XmlInclude(typeof (FileV3EmailAccount))]
    [XmlInclude(typeof (FileV3ImageShackAccount))]
    [XmlInclude(typeof (FileV3HowToAccount))]
    [XmlInclude(typeof (FileV3WordPressAccount))]
    [XmlInclude(typeof(FileV3SharePointAccount))]
    public abstract class FileV3ServiceAccount
    {
        /// <summary>
        /// Created in both constructors, so objects built by the serializer can also call Encrypt
        /// and Decrypt; being private, it is never written to the XML.
        /// </summary>
        private readonly CryptoJsonConverter _crypto;

        [Obsolete("You don't look like a serializer", true)]
        protected FileV3ServiceAccount()
        {
            _crypto = new CryptoJsonConverter();
        }

        protected FileV3ServiceAccount(Guid id, string name)
        {
            Id = id;
            Name = name;
            _crypto = new CryptoJsonConverter();
        }

        protected string Encrypt(object value)
        {
            return _crypto.Serialize(value);
        }

        protected T Decrypt<T>(string value)
        {
            return _crypto.Deserialize<T>(value);
        }

        [XmlAttribute("id")]
        public Guid Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
