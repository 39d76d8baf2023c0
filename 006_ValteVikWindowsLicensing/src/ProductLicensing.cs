using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace ValteVik.Windows.Licensing;

internal static class ProductLicense
{
    /// <summary>Public key injected as assembly metadata at build.</summary>
    public static string PublicKey { get; } =
        typeof(ProductLicense).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(static attribute => attribute.Key == "ValteVikLicensePublicKey")?.Value
        ?? string.Empty;
}

/// <summary>
/// Windows SMBIOS identity over P/Invoke. Reads at most 1 MiB and only a validated Type 1
/// UUID. All-zero and all-ones UUIDs are treated as unavailable. The private identifier is
/// prefixed by app, OS, and source, then hashed locally.
/// </summary>
public static class WindowsDeviceIdentity
{
    private const uint RawSmbiosProvider = 0x52534D42;
    private const int MaximumFirmwareBytes = 1024 * 1024;

    /// <summary>
    /// Firmware identity, else the installation identity (MachineGuid). VM firmware may report an
    /// all-zero UUID, so the installation identity is the fallback. An already-enrolled
    /// installation identity is kept, so a firmware identity that appears later does not unbind it.
    /// </summary>
    /// <returns>64-char fingerprint, or null if both identities are unavailable.</returns>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static string? GetFingerprint(string? enrolledFingerprint = null) =>
        SelectFingerprint(SmbiosFingerprint(ReadFirmware()), InstallationFingerprint(ReadMachineGuid()),
            enrolledFingerprint);

    /// <summary>
    /// An enrolled firmware fingerprint needs no special case because firmware already wins. Only
    /// an enrolled installation fingerprint overrides it.
    /// </summary>
    internal static string? SelectFingerprint(
        string? firmware, string? installation, string? enrolled) =>
        installation is not null && installation == enrolled ? installation : firmware ?? installation;

    internal static string? SmbiosFingerprint(ReadOnlySpan<byte> raw)
    {
        // Raw SMBIOS data starts with an 8-byte header whose bytes 4–7 hold the table length,
        // little-endian.
        if (raw.Length < 8) return null;
        var tableLength = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(raw[4..]);
        // Comparing against raw.Length - 8 cannot overflow, since raw.Length is at least 8 here.
        if (tableLength > raw.Length - 8) return null;
        var table = raw.Slice(8, (int)tableLength);
        while (table.Length >= 4)
        {
            var type = table[0];
            var structureLength = table[1];
            // Type 127 marks the end of the table. A length below the 4-byte header, or one
            // running past the table, stops the walk with null.
            if (type == 127 || structureLength < 4 || structureLength > table.Length) return null;
            var stringArea = table[structureLength..];
            // The string set ends with a double NUL.
            var stringEnd = stringArea.IndexOf("\0\0"u8);
            if (stringEnd < 0) return null;
            if (type == 1)
            {
                // The UUID sits at offsets 8 to 23 of the Type 1 structure, so the formatted area
                // must span at least 0x18 bytes.
                if (structureLength < 0x18) return null;
                var uuid = table.Slice(8, 16);
                // All-zero and all-ones UUIDs are placeholders shared by many machines.
                if (uuid.IndexOfAnyExcept((byte)0) < 0 || uuid.IndexOfAnyExcept((byte)0xFF) < 0) return null;
                return Hash("smbios", Convert.ToHexString(uuid).ToLowerInvariant());
            }
            // The next structure begins after the formatted area, the string set and its two
            // terminating NULs.
            table = table[(structureLength + stringEnd + 2)..];
        }
        return null;
    }

    /// <summary>HKLM\SOFTWARE\Microsoft\Cryptography — the system installation id, not a user ID.</summary>
    internal static string? InstallationFingerprint(string? value)
    {
        // Guid.TryParse accepts several layouts. Formatting with "N" makes braced and hyphenated
        // forms hash the same.
        if (!Guid.TryParse(value, out var guid) || guid == Guid.Empty || guid == UnsetInstallationId)
        {
            return null;
        }
        return Hash("machine-guid", guid.ToString("N"));
    }

    // An all-ones id means unset.
    private static readonly Guid UnsetInstallationId = new("ffffffff-ffff-ffff-ffff-ffffffffffff");

    private static string Hash(string source, string id)
    {
        // The prefix keeps firmware and installation ids apart, so equal raw values from different
        // sources hash differently.
        var input = Encoding.UTF8.GetBytes("app.valtevik.device.v1:windows:" + source + ":" + id);
        try
        {
            return Convert.ToHexString(SHA256.HashData(input)).ToLowerInvariant();
        }
        finally
        {
            // This wipes the plaintext identifier bytes once they are hashed.
            CryptographicOperations.ZeroMemory(input);
        }
    }

    [DllImport("kernel32.dll", ExactSpelling = true)]
    private static extern uint GetSystemFirmwareTable(uint provider, uint table, [Out] byte[]? buffer, uint bufferSize);

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static byte[] ReadFirmware()
    {
        var needed = GetSystemFirmwareTable(RawSmbiosProvider, 0, null, 0);
        // Zero means the call failed or no table exists. An oversized table is refused rather than
        // allocated.
        if (needed > MaximumFirmwareBytes || needed == 0) return [];
        var buffer = new byte[(int)needed];
        // The table may change size between the two calls. A differing count returns empty rather
        // than a partial buffer.
        return GetSystemFirmwareTable(RawSmbiosProvider, 0, buffer, needed) == needed ? buffer : [];
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static string? ReadMachineGuid()
    {
        try
        {
            // Registry64 reads the 64-bit view even from a 32-bit process, where the key would
            // otherwise be redirected.
            using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var key = root.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            // A missing key or a non-string value yields null.
            return key?.GetValue("MachineGuid") as string;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
            return null;
        }
    }
}

public enum ActivationFailure
{
    Unreachable,
    InvalidSerial,
    InvalidFingerprint,
    Revoked,
    Expired,
    EmailMismatch,
    SeatsFull,
    NotActivated,
    Rejected
}

public enum LocalLicenseError
{
    DeviceUnavailable,
    StorageUnavailable,
    NoLicense,
    InconsistentGrant,
    PreviousSeatNotReleased
}
