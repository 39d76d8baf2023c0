namespace SOLVARIO.Common.Job
{
    using System;

    /// <summary>
    /// Remote result with only the primary link.
    /// </summary>
    public class SingleLinkRemotePackage : RemoteOutputPackage
    {
        public SingleLinkRemotePackage(Uri primaryUri)
            : base(primaryUri)
        {
        }
    }
}
