/*
 * Image-sharing account with two constructors: an anonymous form that sets only the flag and a
 * placeholder Email text, and a full form with user id, auth token, email, user name and the
 * public-upload choice.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class ImageShackAccount : ServiceAccount
    {
        #region Constructors (3)

        /// <summary>
        /// UserId stays 0, AuthToken and UserName stay null, and IsPublicUpload stays false.
        /// </summary>
        public ImageShackAccount(Guid id, string name)
            : base(id, name)
        {
            IsAnonymous = true;
            Email = "Anonymous User";
        }

        /// <summary>
        /// Leaves IsAnonymous at its default of false.
        /// </summary>
        public ImageShackAccount(
            Guid id,
            string name,
            int userId,
            string authToken,
            string email,
            string userName,
            bool isPublicUpload)
            : base(id, name)
        {
            UserId = userId;
            AuthToken = authToken;
            Email = email;
            UserName = userName;
            IsPublicUpload = isPublicUpload;
        }

        #endregion Constructors

        #region Properties (7)

        public int UserId { get; set; }

        public string AuthToken { get; set; }

        public string Email { get; set; }

        public string UserName { get; set; }

        public bool IsPublicUpload { get; set; }

        public bool IsAnonymous { get; set; }

        public override ServiceAccountType Type => ServiceAccountType.ImageSharing;

        #endregion Properties
    }
}
