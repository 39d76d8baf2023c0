/*
 * Version and product strings shared by the rest of the code.
 */
using System;

namespace AlroLio.Kernel {
    public static class PdConstants {
        public static Version ProductVersion = new Version("4.0.0.1387");
        /// <summary>
        /// Packs the four parts into one integer, e.g. 4.0.0.1387 gives 4*10^8 + 0*10^6 + 0*10^4 +
        /// 1387 = 400001387. Values order correctly while Minor and Build stay below 100 and
        /// Revision below 10000.
        /// </summary>
        public static int VersionDigit = (ProductVersion.Major * 100 * 100 * 10000) + ProductVersion.Minor * 100 * 10000 + ProductVersion.Build * 10000 + ProductVersion.Revision;

        public const string ActualVersionStr = "4.3.0";
        public const string VersionStr = "4.0.0.1387";
        public const string Title = "ValteVik";
        public const string Description = "Document Your Steps Easily";
        public const string ProductName = "ValteVik";
        public const string ProductTitle = "ValteVik";
        public const string ProductRootDir = "ValteVikApp";
        public const string CompanyName = "ValteVik LLC";
        public const string Copyright = "Copyright © ValteVik LLC 2016";
        public const string Trademark = "";
    }
}
