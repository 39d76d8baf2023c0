/*
 * Remote result consisting only of the primary URI, kept in the base class.
 */
namespace SOLVARIO.Common.Job
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class SingleLinkRemotePackage : RemoteOutputPackage
    {
        public SingleLinkRemotePackage(Uri primaryUri)
            : base(primaryUri)
        {
        }
    }
}
