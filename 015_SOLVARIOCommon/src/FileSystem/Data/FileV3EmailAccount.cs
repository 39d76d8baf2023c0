/*
 * Holds an email service account that is serialized to XML as an emailV3 element. The public
 * constructor passes id and name to the base account and stores the recipient, subject and body,
 * each written as an XML attribute.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlType("emailV3")]
    public class FileV3EmailAccount : FileV3ServiceAccount
    {
        /// <summary>
        /// Marking this obsolete as an error stops code from calling it at compile time, while
        /// XmlSerializer can still use it through reflection because it needs a parameterless
        /// constructor.
        /// </summary>
        [Obsolete("You don't look like a serializer", true)]
        // ReSharper disable UnusedMember.Global
        public FileV3EmailAccount()
        // ReSharper restore UnusedMember.Global
        {}

        public FileV3EmailAccount(Guid id, string name, string recepient, string subject, string body) : base(id, name)
        {
            Recepient = recepient;
            Subject = subject;
            Body = body;
        }

        
        [XmlAttribute("recepient")]
        public string Recepient { get; set; }
        [XmlAttribute("subject")]
        public string Subject { get; set; }
        [XmlAttribute("body")]
        public string Body { get; set; }
    }

}
