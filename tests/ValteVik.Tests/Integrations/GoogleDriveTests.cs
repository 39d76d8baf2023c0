using System.Security.Cryptography;
using System.Text;
using System.Web;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;

namespace ValteVik.Tests.Integrations;

public sealed class GoogleDriveTests : IDisposable
{
    readonly string _root = Directory.CreateTempSubdirectory("valtevik-drive-").FullName;
    static readonly GoogleDriveOAuthConfiguration Configuration = new("client", "secret", new Uri("https://accounts.example/auth"));

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>The real store; the XOR stands in for DPAPI, which Linux lacks.</summary>
    GoogleDriveCredentialStore Store() => new(_root, Xor, Xor);
    static byte[] Xor(byte[] bytes) => [.. bytes.Select(b => (byte)(b ^ 0x5A))];

    GoogleDriveConnectionClient Connected(LocalServer server, DateTimeOffset expiresAt)
    {
        Store().Save(new GoogleDriveCredential(Configuration.Fingerprint, "ada@example.com", "stale", "refresh-1", expiresAt));
        return new(Configuration, Store(), server.Client());
    }

    static Task<DriveExportArtifact> ArtifactAsync(byte[] data) => DriveExportArtifact.PrepareRenderedAsync(
        "Guide", ".pdf", "application/pdf", "valtevik-drive-test-", (path, token) => File.WriteAllBytesAsync(path, data, token),
        () => { }, CancellationToken.None, CancellationToken.None);

    [Fact]
    public async Task TutorialUploadRefreshesTheExpiredTokenOnceAndStreamsTheFileIntoOneResumableSession()
    {
        var data = RandomNumberGenerator.GetBytes(150_000);
        LocalServer.Request? session = null;
        LocalServer.Reply Drive(LocalServer.Request request)
        {
            if (request.Path == "/token")
                return new(200, new { access_token = "fresh", expires_in = 3600, token_type = "Bearer" });
            if (request.Path.StartsWith("/drive/v3/files/generateIds"))
                return new(200, new { ids = new[] { "file-1" } });
            if (request.Method == "POST")
            {
                // The session request is kept so that the final reply can echo its id, name and
                // appProperties.
                session = request;
                return new(200, Location: "https://www.googleapis.com/upload/drive/v3/files?uploadType=resumable&upload_id=u1");
            }
            // The stand-in keeps what the session announced and answers with what it received.
            return new(200, new
            {
                id = session!.Json.GetProperty("id").GetString(), name = session.Json.GetProperty("name").GetString(),
                mimeType = "application/pdf", trashed = false, size = request.Body.Length.ToString(),
                md5Checksum = Convert.ToHexStringLower(MD5.HashData(request.Body)),
                appProperties = session.Json.GetProperty("appProperties"),
            });
        }
        using var server = new LocalServer(Drive);
        // The stored access token expired five minutes ago, so the upload must refresh it first.
        var client = Connected(server, DateTimeOffset.UtcNow.AddMinutes(-5));
        using var artifact = await ArtifactAsync(data);
        var progress = new Collect<GoogleDriveUploadProgress>();

        var file = await client.CreateTutorialUploadJob(artifact).UploadAsync(progress);

        // The order is exactly one refresh, one id request, one session start and one PUT, so the
        // whole file goes up in a single resumable session.
        Assert.Equal(["POST /token", "GET /drive/v3/files/generateIds", "POST /upload/drive/v3/files", "PUT /upload/drive/v3/files"],
            server.Requests.Select(r => r.Method + " " + r.Path.Split('?')[0]));
        Assert.Contains("grant_type=refresh_token", server.Requests[0].Text);
        // Every call after the refresh carries the new token.
        Assert.All(server.Requests.Skip(1), r => Assert.Equal("Bearer fresh", r.Headers["Authorization"]));
        // The session start announces the full length before any bytes are sent.
        Assert.Equal("150000", server.Requests[2].Headers["X-Upload-Content-Length"]);
        Assert.Equal(data, server.Requests[3].Body);
        // Progress starts at 0 and grows by 65,536 per chunk: 65,536 + 65,536 + 18,928 = 150,000.
        // The value 150,000 repeats once the phase turns to Confirming.
        Assert.Equal([0, 65_536, 131_072, 150_000, 150_000], progress.Items.Select(p => p.BytesSent));
        Assert.Equal(GoogleDriveUploadPhase.Confirming, progress.Items[^1].Phase);
        Assert.Equal(("file-1", "drive.google.com"), (file.Id, file.Url.Host));
        // The refreshed token is written back to the store.
        Assert.Equal("fresh", Store().Load()!.AccessToken);
    }

    [Fact]
    public async Task RejectedRefreshTokenEndsTheConnection()
    {
        // invalid_grant on refresh ends the connection: the error is Expired, the client reports
        // disconnected, and the stored credential is removed.
        using var server = new LocalServer(_ => new(400, new { error = "invalid_grant" }));
        var client = Connected(server, DateTimeOffset.UtcNow.AddMinutes(-5));
        using var artifact = await ArtifactAsync([1, 2, 3]);

        var error = await Assert.ThrowsAsync<GoogleDriveConnectionException>(() => client.CreateTutorialUploadJob(artifact).UploadAsync());

        Assert.Equal(GoogleDriveConnectionError.Expired, error.Error);
        Assert.False(client.GetConnection().Connected);
        Assert.Null(Store().Load());
    }

    [Fact]
    public async Task ConnectReceivesTheCodeOnTheLoopbackAndStoresTheAccount()
    {
        string? challenge = null;
        // The token endpoint accepts the code only if the verifier's SHA-256, in unpadded
        // base64url, equals the challenge sent in the auth URL (PKCE S256).
        using var server = new LocalServer(request => request.Path switch
        {
            "/token" when HttpUtility.ParseQueryString(request.Text) is var form && form["code"] == "c0de"
                && Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"]!))).TrimEnd('=').Replace('+', '-').Replace('/', '_') == challenge
                => new(200, new { access_token = "a1", refresh_token = "r1", expires_in = 3600, token_type = "Bearer", scope = "https://www.googleapis.com/auth/drive.file" }),
            var p when p.StartsWith("/drive/v3/about") => new(200, new { user = new { emailAddress = "ada@example.com" } }),
            _ => new(400, new { error = "invalid_request" }),
        });
        using var browser = new HttpClient();
        Task<HttpResponseMessage>? page = null;
        var client = new GoogleDriveConnectionClient(Configuration, Store(), server.Client());

        // The callback acts as the browser: it takes the challenge, state and loopback
        // redirect_uri from the auth URL and calls that redirect with the code.
        await client.ConnectAsync((uri, _) =>
        {
            var query = HttpUtility.ParseQueryString(uri.Query);
            challenge = query["code_challenge"];
            // The state goes back unchanged, and the request must be answered by the client's own
            // loopback listener.
            page = browser.GetAsync($"{query["redirect_uri"]}?state={Uri.EscapeDataString(query["state"]!)}&code=c0de");
            return Task.FromResult(true);
        });

        var response = await page!;
        Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("Authorization response received", await response.Content.ReadAsStringAsync());
        // A new client over the same store sees the account, which shows the connection was
        // persisted.
        Assert.Equal("ada@example.com", new GoogleDriveConnectionClient(Configuration, Store(), server.Client()).GetConnection().AccountEmail);
    }
}
