/*
 * Remote result made of a primary URI and further asset strings.
 */
namespace SOLVARIO.Common.Job
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class MultipleLinksRemotePackage : RemoteOutputPackage
    {
        #region Constructors

        public MultipleLinksRemotePackage(Uri primaryUri, string[] assets)
            : base(primaryUri)
        {
            Assets = assets;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Without a DataMember attribute, this property is left out of data-contract
        /// serialization, and a null argument is stored as null.
        /// </summary>
        public string[] Assets
        {
            get;
            set;
        }

        #endregion
    }

}
