/*
 * Image quality levels whose values are percentages from 25 to 100.
 */
using System.Linq;

namespace SOLVARIO.Common.FileSystem.Data
{
    public enum FileV3ImageQuality
    {
        //last setting from database;
        None = -1,

        Low = 25,

        Average = 50,

        High = 75,

        Best = 100
    }
}
