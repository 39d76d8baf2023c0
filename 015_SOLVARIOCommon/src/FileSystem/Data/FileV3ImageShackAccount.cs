/*
 * Describes an ImageShack upload account that is serialized to XML as an imageshackV3 element. The
 * two-argument constructor creates an anonymous account from the id and name only. The full
 * constructor records a signed-in user's id, token, email, user name and public-upload choice, and
 * leaves IsAnonymous false.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlType("imageshackV3")]
    public class FileV3ImageShackAccount : FileV3ServiceAccount
    {
        [Obsolete("You don't look like a serializer", true)]
        // ReSharper disable UnusedMember.Global
        public FileV3ImageShackAccount()
        // ReSharper restore UnusedMember.Global
        {}

        public FileV3ImageShackAccount(Guid id, string name) : base(id, name)
        {
            IsAnonymous = true;
        }

        public FileV3ImageShackAccount(Guid id, string name, int userId, string authToken, string email, string userName, bool isPublicUpload) : base(id, name)
        {
            UserId = userId;
            AuthToken = authToken;
            Email = email;
            UserName = userName;
            IsPublicUpload = isPublicUpload;
        }

        
        /// <summary>
        /// These four properties have no Xml attribute markup, so XmlSerializer writes them as
        /// child elements rather than as attributes.
        /// </summary>
        public int UserId { get; set; }
        public string AuthToken { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }

        [XmlAttribute("isPublicUpload")]
        public bool IsPublicUpload { get; set; }
        [XmlAttribute("isAnonymous")]
        public bool IsAnonymous { get; set; }
    }
}
