using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ValteVik.Windows.Integrations;

/// <summary>
/// The OAuth client the app signs in with. It ships beside the app as google-drive-oauth.json in
/// the "installed" client format; without that file Google Drive is unavailable.
/// </summary>
internal sealed record GoogleDriveOAuthConfiguration(string ClientId, string ClientSecret, Uri AuthorizationEndpoint)
{
    internal const string FileName = "google-drive-oauth.json";

    /// <summary>Credentials issued under another client id or secret are not used.</summary>
    public string Fingerprint { get; } = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(ClientId + "\n" + ClientSecret)));

    internal static GoogleDriveOAuthConfiguration? LoadBundled(string baseDirectory)
    {
        try
        {
            using var document = JsonDocument.Parse(File.ReadAllBytes(Path.Combine(baseDirectory, FileName)));
            var client = document.RootElement.GetProperty("installed");
            string? Read(string name) => client.TryGetProperty(name, out var value) ? value.GetString() : null;
            return Read("client_id") is { Length: > 0 } id && Read("client_secret") is { Length: > 0 } secret
                ? new(id, secret, new Uri(Read("auth_uri") ?? "https://accounts.google.com/o/oauth2/v2/auth", UriKind.Absolute))
                : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
            or JsonException or KeyNotFoundException or InvalidOperationException or UriFormatException)
        {
            return null;
        }
    }
}

/// <summary>What the browser brought back to the loopback address.</summary>
internal sealed record GoogleDriveOAuthCallback(string? Code, bool Denied);

/// <summary>The PKCE verifier and the state of one sign-in.</summary>
internal sealed class GoogleDriveOAuthAttempt
{
    public string Verifier { get; } = Encode(RandomNumberGenerator.GetBytes(32));
    public string State { get; } = Encode(RandomNumberGenerator.GetBytes(32));
    public string Challenge => Encode(SHA256.HashData(Encoding.ASCII.GetBytes(Verifier)));

    private static string Encode(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}

/// <summary>One connect attempt started from the export dialog; cancelling it ends the sign-in.</summary>
public sealed class GoogleDriveAuthorization : CancellationTokenSource;

/// <summary>
/// Receives the sign-in redirect on 127.0.0.1 at a free port. Requests without this attempt's
/// state get the invalid page and the wait goes on; the first one with it ends the sign-in.
/// </summary>
internal static class GoogleDriveLoopback
{
    private const int MaximumRequestBytes = 16 * 1024;

    internal static async Task<(string Code, Uri RedirectUri)> AuthorizeAsync(
        GoogleDriveOAuthConfiguration configuration,
        GoogleDriveOAuthAttempt attempt,
        Func<Uri, CancellationToken, Task<bool>> openBrowser,
        GoogleDriveCallbackText text,
        CancellationToken token)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            var redirect = new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
            var query = string.Join("&", new Dictionary<string, string>
            {
                ["client_id"] = configuration.ClientId,
                ["redirect_uri"] = redirect.AbsoluteUri,
                ["response_type"] = "code",
                ["scope"] = "https://www.googleapis.com/auth/drive.file",
                ["code_challenge"] = attempt.Challenge,
                ["code_challenge_method"] = "S256",
                ["state"] = attempt.State,
                ["access_type"] = "offline",
                ["prompt"] = "consent",
            }.Select(pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value)));
            var authorize = new UriBuilder(configuration.AuthorizationEndpoint) { Query = query }.Uri;
            if (!await openBrowser(authorize, token).ConfigureAwait(false))
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Unavailable);
            while (true)
            {
                using var client = await listener.AcceptTcpClientAsync(token).ConfigureAwait(false);
                GoogleDriveOAuthCallback? callback;
                try
                {
                    callback = await ReceiveAsync(client, attempt.State, text, token).ConfigureAwait(false);
                }
                catch (Exception exception) when (exception is IOException or SocketException
                    or OperationCanceledException && !token.IsCancellationRequested)
                {
                    continue;
                }
                if (callback is { Code: { } code })
                    return (code, redirect);
                if (callback is not null)
                    throw new GoogleDriveConnectionException(callback.Denied
                        ? GoogleDriveConnectionError.Denied
                        : GoogleDriveConnectionError.Callback);
            }
        }
        finally
        {
            listener.Stop();
        }
    }

    /// <summary>Reads one request head (10 seconds at most), answers it with the callback page and returns what it carried.</summary>
    private static async Task<GoogleDriveOAuthCallback?> ReceiveAsync(TcpClient client, string state,
        GoogleDriveCallbackText text, CancellationToken token)
    {
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
        deadline.CancelAfter(TimeSpan.FromSeconds(10));
        var stream = client.GetStream();
        var buffer = new byte[MaximumRequestBytes];
        var count = 0;
        while (count < buffer.Length && buffer.AsSpan(0, count).IndexOf("\r\n\r\n"u8) < 0)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(count), deadline.Token).ConfigureAwait(false);
            if (read == 0)
                throw new IOException("The browser closed the connection.");
            count += read;
        }
        var line = Encoding.ASCII.GetString(buffer, 0, count).Split("\r\n")[0].Split(' ');
        GoogleDriveOAuthCallback? callback = null;
        if (line is ["GET", { } target, _] && target.StartsWith("/?", StringComparison.Ordinal))
        {
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var pair in target[2..].Split('&'))
            {
                var split = pair.IndexOf('=');
                if (split > 0)
                    values.TryAdd(Uri.UnescapeDataString(pair[..split]), Uri.UnescapeDataString(pair[(split + 1)..].Replace('+', ' ')));
            }
            if (values.GetValueOrDefault("state") == state)
            {
                var code = values.GetValueOrDefault("code");
                callback = new(code is { Length: > 0 and <= 4096 } ? code : null, values.GetValueOrDefault("error") == "access_denied");
            }
        }
        // A browser that left before the page arrived does not undo the callback it brought.
        try { await stream.WriteAsync(GoogleDriveCallbackPage.Response(text, callback), deadline.Token).ConfigureAwait(false); }
        catch (IOException) when (callback is not null) { }
        return callback;
    }
}
