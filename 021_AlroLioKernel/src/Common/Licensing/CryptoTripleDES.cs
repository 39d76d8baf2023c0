using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AlroLio.Kernel.Common.Licensing {
    /// <summary>
    /// TripleDES encryption of registry values; key and vector are derived from the product name.
    /// </summary>
    public class CryptoTripleDES {
        private readonly byte[] _key;
        private readonly byte[] _vector;

        /// <summary>
        /// SHA-256 gives 32 bytes: the first 24 are the key and the last 8 the vector. Changing
        /// either name makes earlier values unreadable.
        /// </summary>
        public CryptoTripleDES() {
            using (var sha = SHA256.Create()) {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(PdConstants.ProductName + PdConstants.CompanyName));
                _key = new byte[24];
                _vector = new byte[8];
                System.Array.Copy(hash, _key, 24);
                System.Array.Copy(hash, 24, _vector, 0, 8);
            }
        }

        public byte[] Encrypt(string text) {
            // Null is encrypted as an empty string.
            return Transform(Encoding.UTF8.GetBytes(text ?? string.Empty), true);
        }

        public string Decrypt(byte[] data) {
            return Encoding.UTF8.GetString(Transform(data, false));
        }

        private byte[] Transform(byte[] data, bool encrypt) {
            using (var des = TripleDES.Create())
            using (ICryptoTransform t = encrypt ? des.CreateEncryptor(_key, _vector) : des.CreateDecryptor(_key, _vector))
            using (var ms = new MemoryStream()) {
                // Closing the CryptoStream writes the final padded block. ToArray must follow it,
                // or the output is cut short.
                using (var cs = new CryptoStream(ms, t, CryptoStreamMode.Write)) {
                    cs.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
