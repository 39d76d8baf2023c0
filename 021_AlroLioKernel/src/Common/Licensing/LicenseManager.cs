/*
 * Keeps the current license, its email and its activation state in static properties, backed by
 * three registry values. The static constructor first copies values from the older v3 locations if
 * the new ones are missing, then loads state through ReadLicense. SetLicense stores a key and
 * email only after LicenseHelper has parsed them. Activate then checks a code against that key and
 * email and persists it. UninstallLicense deletes the three values and reloads, so the in-memory
 * state always ends up matching what the registry holds.
 */
using System;
using System.Security.Cryptography;
using SOLVARIO.Common;
using LO = AlroLio.Kernel.Common.Licensing.Legacy;

namespace AlroLio.Kernel.Common.Licensing
{
    public static class LicenseManager
    {
        #region Legacy Constants
        [Obsolete]
        private const string VALTEVIKOLD_KEY = @"Software\ValteVik_v3";
        [Obsolete]
        private const string LICENSE_KEY = @"Software\ValteVik_v3\Reg";
        [Obsolete]
        private const string LICENSE_ACTIVATION_KEY = @"Software\ValteVik_v3\Activation";
        [Obsolete]
        private const string LICENSE_EMAIL = @"Software\ValteVik_v3\Email";
        #endregion

        public const string RegLicenseKey = "License";
        public const string RegLicenseActivationKey = "LicenseActivation";
        public const string RegLicenseEmailKey = "LicenseEmail";

        static LicenseManager()
        {
            CheckForMigration();
            ReadLicense();
        }

        public static string LicenseEmail { get; private set; }
        public static string LicenseKey { get; private set; }
        public static LicenseInfo LicenseInfo { get; private set; }
        public static bool IsActivated { get; private set; }
        public static bool IsExpired { get; private set; }

        /// <summary>
        /// Activates this installation with the given activation code.
        /// </summary>
        public static bool Activate(string activationCode)
        {
            // The expected code is derived from the key and email already held, so SetLicense or a
            // successful load must come first.
            if (LicenseHelper.IsActivationCodeValid(LicenseKey, LicenseEmail, activationCode))
            {
                IsActivated = true;
                WriteActivation(activationCode);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The email is kept as typed. LicenseHelper lowercases it on each check, so differences in
        /// case do not affect later validation.
        /// </summary>
        public static bool SetLicense(string license, string email)
        {
            LicenseInfo info;
            if (LicenseHelper.TryParseLicense(license, email, out info))
            {
                LicenseInfo = info;
                LicenseEmail = email;
                LicenseKey = license;

                WriteLicense();
                return true;
            }

            return false;
        }

        public static bool UninstallLicense()
        {
            // Uninstalling is refused unless the current license is activated.
            if (!IsActivated)
                return false;

            string oldLic = LicenseKey;
            string oldEmail = LicenseEmail;
            string oldActivation;
            // The activation code is read before deletion so it can be written back if the removal
            // fails.
            RegistryHelper.TryGetValue(RegLicenseActivationKey, out oldActivation);

            bool res = RegistryHelper.TryDeleteValue(RegLicenseKey);
            // With |=, res becomes true if any single value was deleted. The restore below runs
            // only when all three deletions failed.
            res |= RegistryHelper.TryDeleteValue(RegLicenseActivationKey);
            res |= RegistryHelper.TryDeleteValue(RegLicenseEmailKey);

            if (!res)
            {
                RegistryHelper.TrySetValue(RegLicenseKey, oldLic, true);
                RegistryHelper.TrySetValue(RegLicenseEmailKey, oldEmail, true);
                RegistryHelper.TrySetValue(RegLicenseActivationKey, oldActivation, true);
            }

            // read license may be empty because of failure. Can be read or not, doesn't matter
            ReadLicense();

            // Because ReadLicense runs first, a partial removal leaves the state as whatever the
            // remaining values support.
            return res;
        }

        #region Registry IO Methods

        private static void WriteLicense()
        {
            RegistryHelper.TrySetValue(RegLicenseKey, LicenseKey, true);
            RegistryHelper.TrySetValue(RegLicenseEmailKey, LicenseEmail, true);
        }

        private static void WriteActivation(string activationCode)
        {
            RegistryHelper.TrySetValue(RegLicenseActivationKey, activationCode, true);
        }

        private static void ReadLicense()
        {
            // All state is cleared first, so nothing from an earlier license survives a failed or
            // partial read.
            LicenseKey = null;
            LicenseEmail = null;
            IsActivated = false;
            LicenseInfo = null;
            IsExpired = false;

            string lic;
            if (!RegistryHelper.TryGetValue(RegLicenseKey, out lic))
                return;

            string email;
            // A key with no stored email loads nothing; both are needed.
            if (RegistryHelper.TryGetValue(RegLicenseEmailKey, out email))
            {
                LicenseKey = lic;
                LicenseEmail = email;

                string activation;
                LicenseInfo info;
                // The conditions short-circuit, so the license is parsed only after the stored
                // activation code matches. Without a matching code, LicenseInfo stays null.
                if (RegistryHelper.TryGetValue(RegLicenseActivationKey, out activation)
                    && LicenseHelper.IsActivationCodeValid(lic, email, activation)
                    && LicenseHelper.TryParseLicense(lic, email, out info))
                {
                    IsActivated = true;
                    LicenseInfo = info;
                    // An expired license keeps its LicenseInfo but reports IsActivated false and
                    // IsExpired true.
                    if (info.ExpirationDate < DateTime.Now)
                    {
                        IsActivated = false;
                        IsExpired = true;
                    }
                }
            }
        }

        /// <summary>
        /// Migration runs only when the product's major version is 3 and the new license value is
        /// absent. Each old value that can be read is copied on its own, so a missing email or
        /// activation does not block the others.
        /// </summary>
        private static void CheckForMigration()
        {
            // if version is not v3.x do nothing
            if (PdConstants.ProductVersion.Major != 3)
                return;

            // if the new license is present, user is already v3.5+
            string lic;
            // An existing new-style value means migration already happened or is not needed.
            if (RegistryHelper.TryGetValue(RegLicenseKey, out lic)) return;

            // do the re-write
            if (RegistryHelper.TryReadKey(LICENSE_KEY, out lic))
                RegistryHelper.TrySetValue(RegLicenseKey, lic, true);

            if (RegistryHelper.TryReadKey(LICENSE_ACTIVATION_KEY, out lic))
                RegistryHelper.TrySetValue(RegLicenseActivationKey, lic, true);

            if (RegistryHelper.TryReadKey(LICENSE_EMAIL, out lic))
                RegistryHelper.TrySetValue(RegLicenseEmailKey, lic, true);
        }
        #endregion
    }
}
