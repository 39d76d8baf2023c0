using System.IO;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Integrations;

/// <summary>The stored Google Drive sign-in, bound to the OAuth configuration it was issued under.</summary>
internal sealed record GoogleDriveCredential(string Configuration,
    string Email,
    string AccessToken,
    string RefreshToken,
    DateTimeOffset ExpiresAt)
{
    internal static bool ValidEmail(string? value) => value is { Length: > 2 and <= 320 }
        && value.IndexOf('@') is > 0 and var at && at < value.Length - 1
        && !value.Any(char.IsWhiteSpace) && !value.Any(char.IsControl);

    /// <summary>
    /// Tokens must be 1 to 4096 characters with no whitespace or control characters.
    /// </summary>
    internal static bool ValidToken(string? value) => value is { Length: > 0 and <= 4096 }
        && !value.Any(char.IsWhiteSpace) && !value.Any(char.IsControl);

    internal void Validate()
    {
        // ExpiresAt is not checked here. The message carries no field values, so tokens stay out
        // of exceptions.
        if (Configuration is not { Length: > 0 and <= 128 } || !ValidEmail(Email)
            || !ValidToken(AccessToken) || !ValidToken(RefreshToken))
            throw new InvalidDataException("The stored Google Drive connection is invalid.");
    }

    /// <summary>Keeps the tokens out of logs.</summary>
    public override string ToString() => "GoogleDriveCredential";
}

internal sealed class GoogleDriveCredentialStore : IGoogleDriveCredentialStore
{
    /// <summary>Changing these bytes makes saved connections unreadable.</summary>
    private static readonly byte[] Entropy = [.. "ValteVik.Windows.GoogleDrive.v1"u8];

    private readonly ProtectedConnectionStore<GoogleDriveCredential> _store;

    /// <summary>
    /// Validate is handed to the store as the check for this record type.
    /// </summary>
    public GoogleDriveCredentialStore(string root, Func<byte[], byte[]> protect, Func<byte[], byte[]> unprotect) =>
        _store = new ProtectedConnectionStore<GoogleDriveCredential>(root, "google-drive-connection.dat",
            protect, unprotect, static value => value.Validate());

    /// <summary>
    /// DPAPI CurrentUser scope plus Entropy: only the same Windows user, with these exact bytes,
    /// can unprotect a saved file.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal GoogleDriveCredentialStore(string? root = null) : this(root ?? AppStoragePaths.Root,
        value => ProtectedData.Protect(value, Entropy, DataProtectionScope.CurrentUser),
        value => ProtectedData.Unprotect(value, Entropy, DataProtectionScope.CurrentUser))
    {
    }

    public GoogleDriveCredential? Load() => _store.Load();

    public void Save(GoogleDriveCredential value) => _store.Save(value);

    public void Remove() => _store.Remove();
}
