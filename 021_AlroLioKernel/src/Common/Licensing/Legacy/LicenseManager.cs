/*
 * Loads, stores and creates a license kept as encrypted text in the current user's registry. The
 * constructor reads the value, turns its three-digit decimal form back into bytes, decrypts it
 * with Crypto and parses it with License.CreateInstance. SaveLicense does the reverse on
 * License.GetXML(). CreateTrial builds a 30-day trial and saves it at once. The static IsValid and
 * IsExpired checks compare DateTime.Now with the license's CreationDate.
 */
using System;
using System.Security.Cryptography;
using PDCommon = SOLVARIO.Common;
using Microsoft.Win32;


namespace AlroLio.Kernel.Common.Licensing.Legacy
{
    class LicenseManager
    {
        #region Private Methods
        public static bool IsValid(License license)
        {
            DateTime now = DateTime.Now;

            // The license is rejected only if the clock reads more than one full day before its
            // creation time. For example, created on day 10 at 12:00 and checked on day 9 at 11:00
            // gives false.
            if (now < (license.CreationDate - new System.TimeSpan(24, 0, 0, 0)))
                return false;

            return true;
        }

        public static bool IsExpired(License license)
        {
            // check local machine 
            DateTime now = DateTime.Now;

            // Expiry is CreationDate plus DaysToExpiration whole days. A trial created on day 0 at
            // 09:00 with 30 days counts as expired after day 30 at 09:00.
            if (now > (license.CreationDate + new System.TimeSpan(license.DaysToExpiration, 0, 0, 0)))
                return true;

            return false;
        }
        #endregion

        #region Properties

        // chiave nel registro dove cercare la licenza
        public const string LICENSE_KEY = @"Software\ValteVik\Reg";        


        public License License { get; private set; }
        public bool HasLicense
        {

            get { return (License != null); }

        }
                
        public void SetLicense(License license)
        {

            License = license;
        }
        #endregion

        public LicenseManager()
        {
            // leggiamo le informazioni di licenza dal registry e decriptiamole
            RegistryKey pKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(LICENSE_KEY);
            // CreateSubKey opens the key or creates it. On a first run this gives an empty key, so
            // the missing-value branch below is taken.
            if (pKey != null)
            {
                object oVal = pKey.GetValue(LICENSE_KEY);

                pKey.Close();

                if (oVal == null)
                {
                    PDCommon.PDLog.Debug("{0}:No license found.");
                    return;
                }

                // ReadLicense returns null on any failure, so a corrupted value leaves HasLicense
                // false.
                this.License = ReadLicense(oVal.ToString());
            }
        }

        /// <summary>
        /// Any exception from decoding, decrypting or parsing is logged and swallowed, and null is
        /// returned.
        /// </summary>
        public static License ReadLicense(string encrText)
        {
            try
            {
                string textLicense = new Crypto().DecryptString(encrText);
                return License.CreateInstance(textLicense);
            }
            catch (Exception ex)
            {
                PDCommon.PDLog.Error(ex, (object)null);
            }

            return null;
        }

        public void SaveLicense()
        {
            // trasformiamo la licenza in una stringa xml e la salviamo su registry
            try
            {
                RegistryKey pKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(LICENSE_KEY);
                if (pKey != null)
                {
                    Crypto pCrypto = new Crypto();
                    // The encrypted text is stored under a value named the same as the subkey
                    // path, which is where the constructor reads it back.
                    pKey.SetValue(LICENSE_KEY, pCrypto.EncryptToString(License.GetXML()));
                    pKey.Close();
                }
            }
            catch (Exception ex)
            {
                PDCommon.PDLog.Error(ex, "Cannot save license");
            }
        }

        public void CreateTrial()
        {
            System.DateTime globalNetTime = DateTime.Now;

            License temp = new License();
            temp.Type = LicenseTypes.Trial;
            // CreationDate must be set before Information, because the information text is built
            // from it.
            temp.CreationDate = globalNetTime;
            temp.Information = "This is the 30 days trial license, generated on " + temp.CreationDate.ToShortDateString();
            temp.DaysToExpiration = 30;
            License = temp;
            SaveLicense();
        }
    }
}
