using System;
using SOLVARIO.Common;
using LicenseKey;
using System.Globalization;

namespace AlroLio.Kernel.Common.Licensing
{
    public class LicenseHelper
    {
        /// <summary>
        /// IsValid and TryParseLicense take the last five characters as the checksum, so this
        /// string must be exactly five characters.
        /// </summary>
        private static string GetCheckSum(string key)
        {
            // Create a checksum object used for calculations
            Checksum s = new Checksum();

            // Tell the checksum object what checksum algorithm to use
            s.ChecksumAlgorithm = Checksum.ChecksumType.Type1;

            // Calculate the checksum number
            s.CalculateChecksum(key);

            // Generate a checksum string
            return NumberDisplay.CreateNumberString(s.ChecksumNumber, 5, false);
        }

        public static string CreateLicense(LicenseInfo licenseInfo, string email)
        {
            // force lowercase for case insensitive matching
            email = email.ToLowerInvariant();

            // crypt info in order to include it in the same key
            Crypto c = new Crypto();
            // The plaintext has a fixed 12-character layout: ddMMyy (6), months (2), type (1),
            // version (1), max major (2). TryParseLicense reads it back by these offsets, so type
            // and version must be single digits and the two-digit fields below 100. Twelve UTF-8
            // bytes pad to one 16-byte block, which is 32 hex characters.
            byte[] cData = c.Encrypt(string.Format(
                CultureInfo.InvariantCulture,
                "{0}{1}{2}{3}{4}",
                licenseInfo.CreationDate.ToString("ddMMyy", CultureInfo.InvariantCulture),
                licenseInfo.ExpirationMonths.ToString("00"),
                (int)licenseInfo.LicenseType,
                (int)licenseInfo.LicenseVersion,
                licenseInfo.MaxAppMajorVersion.ToString("00")
                ));

            // generate the seed which will make up the first 5 characters
            GenerateKey generateKey = new GenerateKey();
            // The parsers take the first five characters as the seed, so this template must yield
            // exactly five.
            generateKey.LicenseTemplate = "xxxxx";
            generateKey.UseBytes = true;
            generateKey.UseBase10 = false;
            generateKey.CreateKey();
            string licenseKey = generateKey.GetLicenseKey();

            // randomise the info data using the generated key.
            cData = RandomiseSensitiveData(cData, licenseKey);

            // generate the email token
            string emailToken = CryptAndRandEmail(email, licenseKey);

            // convert to hex string
            string licenseInfoHex = Crypto.ByteArrToHexString(cData);

            // generate checksum from all data together
            string cs = GetCheckSum(string.Format("{0}-{1}-{2}", licenseKey, emailToken, licenseInfoHex));

            // full license name is {licenseSeed}-{emailInfo}-{encryptedInfo}-{checksum}
            return string.Format("{0}-{1}-{2}-{3}", licenseKey, emailToken, licenseInfoHex, cs);
        }

        public static bool IsValid(string license, string email)
        {
            try
            {
                // force lowercase for case insensitive matching
                email = email.ToLowerInvariant();

                // get checksum part
                string cs = license.Substring(license.Length - 5);

                // take all data, exclude checksum and the dash before it
                string dataForChecksum = license.Substring(0, license.Length - 5 - 1);

                // get the random seed
                string randKeyPart = license.Substring(0, 5);

                // calculate actual checksum
                string realcs = GetCheckSum(dataForChecksum);

                // get the email token
                string emailPart = license.Substring(5 + 1, 5);

                // calculate actual email token
                string realemailPart = CryptAndRandEmail(email, randKeyPart);

                // A short or null license throws inside the try and yields false.
                return string.Equals(cs, realcs) && string.Equals(emailPart, realemailPart);
            }
            catch
            {
                return false;
            }
        }

        private static string CryptAndRandEmail(string email, string randKeyPart)
        {
            // encrypt email
            Crypto lmCrypto = new Crypto();
            // The fixed key and vector make the ciphertext depend only on the email, so the token
            // can be recomputed from the email and the seed.
            byte[] emailInfo = lmCrypto.Encrypt(email);

            // randomize email
            emailInfo = RandomiseSensitiveData(emailInfo, randKeyPart);

            // get hex string to verify email token
            return Crypto.ByteArrToHexString(emailInfo).Substring(0, 5);
        }

        private static byte[] RandomiseSensitiveData(byte[] data, string randKeyPart)
        {
            // update encrypted info bytes with seed
            foreach (byte rVal in randKeyPart)
            {
                // store one byte from seed in a var
                byte xor = rVal;

                // add bytes to random array
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = (byte)((byte)data[i] + xor);
                }
            }

            return data;
        }

        /// <summary>
        /// This is the inverse of RandomiseSensitiveData. The same seed subtracts the same total
        /// modulo 256, so 75 with "AB" goes back to 200. The array is changed in place.
        /// </summary>
        private static byte[] DerandomizeSensitiveData(byte[] data, string randKeyPart)
        {
            // update encrypted info bytes with seed
            foreach (byte rVal in randKeyPart)
            {
                // store one byte from seed in a var
                byte xor = rVal;

                // remove bytes from random array
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = (byte)((byte)data[i] - xor);
                }
            }

            return data;
        }

        public static bool TryParseLicense(string license, string email, out LicenseInfo info)
        {
            info = null;

            // force lowercase for case insensitive matching
            email = email.ToLowerInvariant();

            // get license integerity first
            if (!IsValid(license, email))
                return false;

            // get abridged license
            try
            {
                // retrieve license info substring
                string str = license
                                .Substring(0, license.Length - 5)
                                .Substring(5 + 1 + 5 + 1);

                // remove dashes
                string str1 = str.Trim('-');

                // convert hex string to byte array
                byte[] bytes = Crypto.HexStringToByteArr(str1);

                // read random seed
                string randKeyPart = license.Substring(0, 5);

                // unrandom infos
                bytes = DerandomizeSensitiveData(bytes, randKeyPart);

                // decrypt infos
                Crypto c = new Crypto();
                // A wrong seed or damaged hex gives bad padding or bad text; the exception is
                // caught and the method returns false.
                string decInfos = c.Decrypt(bytes);

                // parse infos
                string[] decReads = new string[5];
                // These offsets must stay in step with the format string in CreateLicense.
                decReads[0] = decInfos.Substring(0, 6);
                decReads[1] = decInfos.Substring(6, 2);
                decReads[2] = decInfos.Substring(8, 1);
                decReads[3] = decInfos.Substring(9, 1);
                decReads[4] = decInfos.Substring(10, 2);

                // create info object
                info = new LicenseInfo()
                {
                    CreationDate = DateTime.ParseExact(decReads[0], "ddMMyy", CultureInfo.InvariantCulture),
                    ExpirationMonths = Convert.ToInt16(decReads[1]),
                    LicenseType = (LicenseTypes)Convert.ToInt16(decReads[2]),
                    LicenseVersion = (LicenseVersion)Convert.ToInt16(decReads[3]),
                    MaxAppMajorVersion = Convert.ToInt16(decReads[4]),
                };

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsActivationCodeValid(string license, string email, string activation)
        {
            // force lowercase for case insensitive matching
            email = email.ToLowerInvariant();

            // The email is lowercased before this try, so a null email throws out of the method
            // instead of returning false.
            try
            {
                string myActivation = GetActivationCode(license, email);

                return string.Equals(activation, myActivation);
            }
            catch
            {
                return false;
            }
        }

        public static string GetActivationCode(string license, string email)
        {
            // force lowercase for case insensitive matching
            email = email.ToLowerInvariant();

            // join infos
            string infos = string.Format("{0}-{1}-{1}", license, email);

            // encrypt datas
            Crypto crypto = new Crypto();
            byte[] cryptedDatas = crypto.Encrypt(infos);

            // generate hex string
            string hex = Crypto.ByteArrToHexString(cryptedDatas);

            // Ten hex characters are the first 5 ciphertext bytes. The encryption is
            // deterministic, so the same license and email always reproduce the same code.
            return hex.Substring(0, 10);
        }
    }
}
