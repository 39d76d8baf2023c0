/*
 * Serializable user profile with an id and a user name.
 */
using System;
using System.Runtime.Serialization;

namespace SOLVARIO.Common.Data
{
    [DataContract]
    public class UserProfileEntity
    {
        public UserProfileEntity()
        {
            // Each new instance gets the same fixed Id; deserialization skips this constructor.
            Id = new Guid("{622EA3C6-C10E-4C98-B0D3-8B208674806F}");
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string UserName { get; set; }
    }
}
