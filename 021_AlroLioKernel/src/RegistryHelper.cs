/*
 * Reads, writes and deletes string values under a per-user registry key named after the product's
 * major version. Written values can be encrypted, Base64-encoded and prefixed with EncryptionTag.
 * Reads decode only values that carry the prefix, so plain and encrypted values can share a key.
 * Each Try method logs any exception and returns false instead of throwing.
 */
using System;
using System.IO;
using AlroLio.Kernel.Common.Licensing;
using Microsoft.Win32;

namespace AlroLio.Kernel {
    public class RegistryHelper {
        private static readonly CryptoTripleDES _crypto = new CryptoTripleDES();
        private const string RegRoot = @"Software\ValteVik";
        private const string VersionFormat = "v{0}";
        private const string EncryptionTag = "cr1";

        public static bool TrySetValue(string valueName, string value, bool encrypt = true) {
            return TrySetValue(null, valueName, value, encrypt);
        }

        public static bool TrySetValue(string subKey, string valueName, string value, bool encrypt = true) {
            try {
                using (RegistryKey key = GetRootKey(subKey)) {
                    if (encrypt) {
                        value = EncryptionTag + Convert.ToBase64String(_crypto.Encrypt(value));
                    }

                    key.SetValue(valueName, value);
                    return true;
                }
            } catch (Exception e) {
                SOLVARIO.Common.PDLog.Error(e);
                return false;
            }
        }

        public static bool TryGetValue(string valueName, out string value) {
            return TryGetValue(null, valueName, out value);
        }

        public static bool TryGetValue(string subKey, string valueName, out string value) {
            try {
                using (RegistryKey key = GetRootKey(subKey)) {
                    // A missing value makes GetValue return null and ToString throw, so the method
                    // logs and returns false.
                    value = key.GetValue(valueName).ToString();

                    // An empty stored string also yields false, with value set to null.
                    if (!string.IsNullOrEmpty(value)) {
                        // A value written with encrypt false that happens to start with the tag is
                        // decoded too, and that fails unless the rest is Base64 the decrypter
                        // accepts.
                        if (value.StartsWith(EncryptionTag)) {
                            value = value.Substring(EncryptionTag.Length);
                            value = _crypto.Decrypt(Convert.FromBase64String(value));
                        }

                        return true;
                    }
                }
            } catch (Exception e) {
                SOLVARIO.Common.PDLog.Error(e);
            }

            value = null;
            return false;
        }

        public static bool TryDeleteValue(string valueName) {
            return TryDeleteValue(null, valueName);
        }

        public static bool TryDeleteValue(string subKey, string valueName) {
            try {
                using (RegistryKey key = GetRootKey(subKey)) {
                    // DeleteValue throws when the value is absent, which becomes a logged false.
                    key.DeleteValue(valueName);
                    return true;
                }
            } catch (Exception e) {
                SOLVARIO.Common.PDLog.Error(e);
            }

            return false;
        }

        [Obsolete("Obsolete helper method")]
        internal static bool TryReadKey(String keyName, out string value) {
            value = null;

            // Opens or creates a subkey named keyName under the current user, and then reads a
            // value with that same name.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(keyName);

            if ((rk != null) && rk.GetValue(keyName) != null) {
                value = rk.GetValue(keyName).ToString();
                rk.Close();
            }

            return value != null;
        }

        private static RegistryKey GetRootKey(string subKey = null) {
            string mainKey = string.Format(VersionFormat, PdConstants.ProductVersion.Major);
            // Example: with major version 4 and subKey "x" the path is Software\ValteVik\v4\x.
            string path = !string.IsNullOrEmpty(subKey) ? Path.Combine(RegRoot, mainKey, subKey) : Path.Combine(RegRoot, mainKey);
            // CreateSubKey opens or creates the key with write access, so even reads create it;
            // callers dispose the key with using.
            return Registry.CurrentUser.CreateSubKey(path);
        }
    }
}
