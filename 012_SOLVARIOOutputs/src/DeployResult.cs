/*
 * Holds the primary URI that a deployment produced; only subclasses can change it.
 */
using System;

namespace SOLVARIO.Outputs
{
    public class DeployResult
    {
        public DeployResult(Uri primaryUri)
        {
            PrimaryUri = primaryUri;
        }
        public Uri PrimaryUri { get; protected set; }
    }
}
