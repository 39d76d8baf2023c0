/*
 * Account types identified by a Guid and a display name. ImageShackAccount has two forms: the
 * two-argument constructor makes an anonymous account with IsAnonymous true and "Anonymous User"
 * as Email, while the full constructor fills in the user details and leaves IsAnonymous false.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public abstract class ServiceAccount
    {
        protected ServiceAccount(Guid id,string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Settable only within the class hierarchy, so outside code cannot change an account's
        /// identity after construction.
        /// </summary>
        public Guid Id { get; protected set; }
        public string Name { get; set; }
    }

    public class ImageShackAccount : ServiceAccount
    {
        public ImageShackAccount(Guid id, string name): base(id,name)
        {
            IsAnonymous = true;
            Email = "Anonymous User";
        }

        public ImageShackAccount(Guid id, string name, int userId,string authToken,string email,string userName,bool isPublicUpload):base(id, name)
        {
            UserId = userId;
            AuthToken = authToken;
            Email = email;
            UserName = userName;
            IsPublicUpload = isPublicUpload;
        }

        public int UserId { get; set; }

        public string AuthToken { get; set; }

        public string Email { get; set; }

        public string UserName { get; set; }


        public bool IsPublicUpload { get; set; }

        public bool IsAnonymous { get; set; }

    }
}
