/*
 * Pairs a version with a first-run time; both are fixed by the constructor and can be changed
 * afterwards only by subclasses.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class DocumentAppDataInfo
    {
        public DocumentAppDataInfo(Version version, DateTime firstRunTime)
        {
            Version = version;
            FirstRunTime = firstRunTime;
        }

        public Version Version { get; protected set; }

        public DateTime FirstRunTime { get; protected set; }
    }
}
