/*
 * Empty data-contract base for whatever result a job returns.
 */
namespace SOLVARIO.Common.Job
{
    using System.Runtime.Serialization;

    [DataContract]
    public class JobPackage
    {
    }
}
