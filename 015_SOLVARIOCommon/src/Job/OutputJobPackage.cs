/*
 * Empty data-contract base for the results of output jobs.
 */
using System.Runtime.Serialization;

namespace SOLVARIO.Common.Job
{
    [DataContract]
    public class OutputJobPackage : JobPackage
    {
    }
}
