/*
 * Dash pattern for drawings: a dash array and an offset, both marked for data-contract
 * serialization.
 */
using System.Runtime.Serialization;

namespace SOLVARIO.Common.Data
{
    [DataContract]
    public class MediaDashStyle
    {
        public MediaDashStyle(double[] dashes, double offset)
        {
            Dashes = dashes;
            Offset = offset;
        }

        [DataMember]
        public double[] Dashes { get; set; }

        [DataMember]
        public double Offset { get; set; }
    }
}
