/*
 * Settings section whose trial start stays null until a value is assigned.
 */
using System;

namespace SOLVARIO.Core.PDSettings
{
    public static partial class AppSettings
    {
        [Serializable]
        public class License : ISettings
        {
            public DateTime? TrialPeriodStart { get; set; }
        }
    }
}
