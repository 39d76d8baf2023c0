/*
 * Abstract data-contract base for remote results. It carries the primary URI, which is serialized
 * as a DataMember.
 */
namespace SOLVARIO.Common.Job
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public abstract class RemoteOutputPackage : OutputJobPackage
    {
        protected RemoteOutputPackage(Uri primaryUri)
        {
            PrimaryUri = primaryUri;
        }
        
        [DataMember]
        public Uri PrimaryUri { get; protected set; }
    }
}
