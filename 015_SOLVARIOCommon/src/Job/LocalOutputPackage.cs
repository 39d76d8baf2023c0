/*
 * Empty data-contract base for results written locally.
 */
namespace SOLVARIO.Common.Job
{
    using System.Runtime.Serialization;

    [DataContract]
    public class LocalOutputPackage : OutputJobPackage
    {
    }
}
