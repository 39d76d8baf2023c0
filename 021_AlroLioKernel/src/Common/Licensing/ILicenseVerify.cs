/*
 * Holds the terms of a license (edition, type, creation date, term in months and highest allowed
 * major version) and derives the expiration date from the creation date and term.
 */
using System;

namespace AlroLio.Kernel.Common.Licensing {
    public enum LicenseVersion {
        Standart = 0,
        Express = 2,
        Pro = 4,
        Confluence = 8
    }

    public enum LicenseTypes {
        Personal = 0,
        /// <summary>
        /// Values other than Personal are separate bits 2, 4 and 8; Personal is 0, the value with
        /// no bits set.
        /// </summary>
        Corporate = 1 << 1,
        Betta = 1 << 2,     // Unlicensed product
        Trial = 1 << 3,     // Trial
    }

    public class LicenseInfo {
        public LicenseInfo() {
            CreationDate = DateTime.Now;
            ExpirationMonths = 12;
            LicenseType = LicenseTypes.Personal;
            LicenseVersion = LicenseVersion.Standart;
        }
        public DateTime CreationDate { get; set; }
        public short ExpirationMonths { get; set; }
        public short MaxAppMajorVersion { get; set; }
        public LicenseTypes LicenseType { get; set; }
        public LicenseVersion LicenseVersion { get; set; }

        public DateTime ExpirationDate {
            get {
                if (ExpirationMonths == 99) {//Forewer
                    return DateTime.MaxValue;
                } else {
                    // A month counts as 30 days, so the default term of 12 gives a date 360 days
                    // after CreationDate.
                    return CreationDate + TimeSpan.FromDays(ExpirationMonths * 30);
                }
            }
        }
    }
}
