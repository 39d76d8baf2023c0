/*
 * Writes and reads string values under the current user's registry hive, storing each value in a
 * subkey whose path is also used as the value name.
 */
using Microsoft.Win32;
using AlroLio.Kernel.Common.Logging;

namespace AlroLio.Kernel.Common.Registry
{
    internal class RegistryHelper
    {
        /// <summary>
        /// Subkey paths under the current user hive, meant to be passed as keyName.
        /// </summary>
        public const string LICENSE_KEY = @"Software\ValteVik_v3\Reg";
        public const string LICENSE_ACTIVATION_KEY = @"Software\ValteVik_v3\Activation";
        public const string LICENSE_EMAIL = @"Software\ValteVik_v3\Email";

        /// <summary>
        /// Write key to the registry.
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public static bool WriteKey(string keyName, string value)
        {
            try
            {
                // CreateSubKey opens the subkey and creates it if absent; if it returns null,
                // nothing is written but true is still returned.
                var skey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyName);
                if (skey != null)
                {
                    skey.SetValue(keyName, value);
                    skey.Close();
                }
                return true;
            }
            catch (System.Exception ex)
            {
                // Something went wrong
                DoubleAppLog.Instance.Warn("RegistryHelper.WriteKey()");
                DoubleAppLog.Instance.Error(ex);
                return false;
            }
        }

        public static bool TryReadKey(string keyName, out string value)
        {
            value = null;
            // Reading also uses CreateSubKey, so looking up a missing key creates it empty and
            // then reports false.
            var skey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyName);
            if (skey != null && skey.GetValue(keyName)!=null)
            {
                value = skey.GetValue(keyName).ToString();
                skey.Close();
            }
            return value != null;
        }
    }
}
