using System;

namespace AlroLio.Kernel {
    /// <summary>
    ///     Version information for an assembly consists of the following four values:
    ///     Major Version
    ///     Minor Version 
    ///     Build Number
    ///     Revision
    /// </summary>
    [Obsolete("Use PdConstants class.")]
    public class VersionInfo {
        /// <summary>
        /// These mirror PdConstants under older names; the Pack, Minor and Build names map to
        /// Minor, Build and Revision.
        /// </summary>
        public static int VersionMajor = PdConstants.ProductVersion.Major;
        public static int VersionPack = PdConstants.ProductVersion.Minor;
        public static int VersionMinor = PdConstants.ProductVersion.Build;
        public static int VersionBuild = PdConstants.ProductVersion.Revision;
        public static int VersionDigit = PdConstants.VersionDigit;
        /// <summary>
        /// const values are copied into callers at compile time, so callers see a change only when
        /// rebuilt.
        /// </summary>
        public const string Version = PdConstants.VersionStr;
        public const string CompanyName = PdConstants.CompanyName;
        public const string Copyright = PdConstants.Copyright;
    }
}
