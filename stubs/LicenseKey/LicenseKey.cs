// Stand-in for the outside LicenseKey library: key generation and number display work;
// the checksum algorithm is unknown, so CalculateChecksum refuses and no licence key validates.
using System;
using System.Security.Cryptography;
using System.Text;

namespace LicenseKey {
    public class Checksum {
        public enum ChecksumType { Type1, Type2 }

        public ChecksumType ChecksumAlgorithm { get; set; }
        public uint ChecksumNumber { get; private set; }

        public void CalculateChecksum(string key) {
            throw new NotSupportedException("LicenseKey checksum algorithm is not available.");
        }
    }

    public class GenerateKey {
        private string _key;

        public string LicenseTemplate { get; set; }
        public bool UseBytes { get; set; }
        public bool UseBase10 { get; set; }

        /// <summary>Fills each 'x' of the template with a random digit (base 10, or base 16 when UseBytes).</summary>
        public void CreateKey() {
            const string digits = "0123456789ABCDEF";
            int radix = UseBase10 || !UseBytes ? 10 : 16;
            var bytes = new byte[(LicenseTemplate ?? string.Empty).Length];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            var sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++) {
                char c = LicenseTemplate[i];
                sb.Append(c == 'x' || c == 'X' ? digits[bytes[i] % radix] : c);
            }
            _key = sb.ToString();
        }

        public string GetLicenseKey() {
            return _key;
        }
    }

    public static class NumberDisplay {
        /// <summary>Writes the number in base 10 or base 36, padded with zeros or cut to the given length.</summary>
        public static string CreateNumberString(uint number, int length, bool base10) {
            const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            uint radix = base10 ? 10u : 36u;
            var sb = new StringBuilder();
            do { sb.Insert(0, digits[(int)(number % radix)]); number /= radix; } while (number > 0);
            string s = sb.ToString().PadLeft(length, '0');
            return s.Substring(s.Length - length);
        }
    }
}
