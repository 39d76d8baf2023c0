using System.Security.Cryptography;

namespace ValteVik.Infrastructure;

/// <summary>Encrypts local secrets for the current Windows user (DPAPI).</summary>
internal static class WindowsDataProtection
{
    public static byte[] Protect(byte[] data) => ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);

    public static byte[] Unprotect(byte[] data) => ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
}
