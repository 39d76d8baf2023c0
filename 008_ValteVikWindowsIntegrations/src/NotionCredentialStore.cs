/*
 * Holds a Notion access record (tokens plus workspace and bot ids) and persists it encrypted in
 * "notion-connection.dat" under a storage root. The record checks its own fields, and the store
 * hands that check to ProtectedConnectionStore together with the protect and unprotect byte
 * transforms. The Windows-only constructor supplies DPAPI transforms bound to the current user
 * with a fixed entropy value, so the bytes must be unprotected with that same entropy.
 */
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Integrations;

internal sealed record NotionCredentials(string AccessToken,
    string? RefreshToken,
    string WorkspaceId,
    string BotId,
    string? WorkspaceName)
{
    [System.Text.Json.Serialization.JsonPropertyName("access_token")]
    public string AccessToken { get; init; } = AccessToken;

    [System.Text.Json.Serialization.JsonPropertyName("refresh_token")]
    public string? RefreshToken { get; init; } = RefreshToken;

    [System.Text.Json.Serialization.JsonPropertyName("workspace_id")]
    public string WorkspaceId { get; init; } = WorkspaceId;

    [System.Text.Json.Serialization.JsonPropertyName("bot_id")]
    public string BotId { get; init; } = BotId;

    [System.Text.Json.Serialization.JsonPropertyName("workspace_name")]
    public string? WorkspaceName { get; init; } = WorkspaceName;

    /// <summary>
    /// The workspace and bot ids together name the connection; NotionPageAccess and
    /// NotionPageCursor carry this same tuple.
    /// </summary>
    internal (string Workspace, string Bot) Identity => (WorkspaceId, BotId);

    internal void Validate()
    {
        // A null refresh token is allowed, but a present one must pass the same token rules; both
        // ids must be hyphenated 36-character GUIDs ("D" format), and a name longer than 256
        // characters fails.
        if (!ValidToken(AccessToken) || RefreshToken is not null && !ValidToken(RefreshToken)
            || !Guid.TryParseExact(WorkspaceId, "D", out _) || !Guid.TryParseExact(BotId, "D", out _)
            || WorkspaceName?.Length > 256)
        {
            throw new NotionConnectionException(NotionConnectionError.Response);
        }
    }

    /// <summary>
    /// A token must be 1 to 4096 characters with no whitespace or control characters, so "abc def"
    /// or "" is rejected.
    /// </summary>
    private static bool ValidToken(string value) => value is { Length: > 0 and <= 4096 }
        && !value.Any(char.IsWhiteSpace) && !value.Any(char.IsControl);

    /// <summary>
    /// A fixed text replaces the record's generated ToString, which would otherwise print every
    /// property, tokens included.
    /// </summary>
    public override string ToString() => "NotionCredentials";
}

internal sealed class NotionCredentialStore : INotionCredentialStore
{
    private static readonly byte[] Entropy = [.. "ValteVik.Windows.Notion.v1"u8];

    private readonly ProtectedConnectionStore<NotionCredentials> _store;

    /// <summary>
    /// Any byte transform pair can be supplied here; the validation callback is passed to the store
    /// alongside it.
    /// </summary>
    public NotionCredentialStore(string root,
        Func<byte[], byte[]> protect,
        Func<byte[], byte[]> unprotect)
    {
        _store = new ProtectedConnectionStore<NotionCredentials>(root, "notion-connection.dat",
            protect, unprotect, static value => value.Validate());
    }

    [SupportedOSPlatform("windows")]
    internal NotionCredentialStore(string? root = null) : this(root ?? AppStoragePaths.Root,
        value => ProtectedData.Protect(value, Entropy, DataProtectionScope.CurrentUser),
        value => ProtectedData.Unprotect(value, Entropy, DataProtectionScope.CurrentUser))
    {
    }

    public NotionCredentials? Load() => _store.Load();

    public void Save(NotionCredentials value) => _store.Save(value);

    public void Remove() => _store.Remove();
}
