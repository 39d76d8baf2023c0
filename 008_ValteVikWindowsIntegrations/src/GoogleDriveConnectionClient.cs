/*
 * Connects the app to a Google Drive account through an OAuth loopback browser flow, keeps the
 * resulting credential in an injected store, and uploads export artifacts as resumable uploads,
 * either converted to a Google document or stored as a plain file. A generation counter guarded by
 * _gate is bumped by each successful connect and each disconnect; DriveAccount snapshots capture
 * it with the email, and nearly every step re-checks the snapshot so work begun for one account
 * fails with AccountChanged once the account changes. Access tokens come from GetAccessTokenAsync,
 * which is serialized by a semaphore and refreshes a minute before expiry. RequestDriveAsync
 * attaches the bearer token, retries once on 401 with a forced refresh, and runs authorization
 * checks around each response. Upload jobs keep their session URI and state between calls, so
 * calling UploadAsync again after a failure probes and resumes the session, or looks up a file
 * whose body was fully sent but whose receipt was lost.
 */
namespace ValteVik.Windows.Integrations;

using ValteVik.Windows.Export;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

public sealed class GoogleDriveConnectionClient
{
    private static readonly Uri TokenEndpoint = new("https://oauth2.googleapis.com/token");
    private static readonly Uri AccountEndpoint = new("https://www.googleapis.com/drive/v3/about?fields=user(emailAddress)");
    /// <summary>
    /// Redirects and cookies are off, so a 308 reply from a session probe reaches
    /// ProbeUploadSessionAsync as a status rather than being followed. The infinite client timeout
    /// leaves each deadline to the linked CancellationTokenSource in SendAsync (60 seconds for most
    /// calls, 300 for an upload body).
    /// </summary>
    private static readonly HttpClient ProductionHttp = new(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false })
    {
        Timeout = Timeout.InfiniteTimeSpan,
    };
    /// <summary>
    /// Upper bound for any JSON body that ReadJsonAsync will buffer, 1 MiB; a larger declared or
    /// actual body fails with Response.
    /// </summary>
    private const int MaximumResponseBytes = 1048576;
    private const string GoogleDocumentContentType = "application/vnd.google-apps.document";
    private const string DocumentFields = "id,name,mimeType,trashed,appProperties";
    /// <summary>
    /// Key of the appProperties entry that carries a DocumentUploadJob's request id, which is how
    /// FindDocumentAsync finds the converted document when the upload receipt was lost.
    /// </summary>
    private const string DocumentRequestProperty = "valtevikDocumentRequest";
    private const string UploadFields = "id,name,mimeType,trashed,size,md5Checksum,appProperties";
    private static readonly Uri GenerateFileIdUri = new("https://www.googleapis.com/drive/v3/files/generateIds?count=1&space=drive&type=files");
    private const string DriveHost = "www.googleapis.com";
    private const string UploadPath = "/upload/drive/v3/files";
    /// <summary>
    /// Per-request deadline for metadata calls, session starts and probes; the body transfer in
    /// SendUploadContentAsync uses 300 seconds instead.
    /// </summary>
    private static readonly TimeSpan DriveRequestTimeout = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Null when no bundled OAuth configuration exists; then IsAvailable is false, ReadCredential
    /// yields nothing and RequireConfiguration throws Unavailable.
    /// </summary>
    private readonly GoogleDriveOAuthConfiguration? _configuration;
    private readonly IGoogleDriveCredentialStore _store;
    private readonly HttpClient _http;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Guards _generation, _authorizing, every credential store read and write, and the _busy flags
    /// of the nested upload jobs, which lock on this same object.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// One permit, so concurrent callers never redeem the same refresh token twice; a caller
    /// waiting behind a refresh finds the freshly saved token and returns it without a second
    /// request.
    /// </summary>
    private readonly SemaphoreSlim _refreshGate = new(1, 1);
    /// <summary>
    /// Incremented on each successful connect and each disconnect; any DriveAccount or captured
    /// check holding an older value is rejected with AccountChanged.
    /// </summary>
    private int _generation;
    /// <summary>
    /// True while a ConnectAsync runs; a second concurrent connect fails with Busy instead of
    /// starting another browser flow.
    /// </summary>
    private bool _authorizing;

    [SupportedOSPlatform("windows")]
    public GoogleDriveConnectionClient()
        : this(GoogleDriveOAuthConfiguration.LoadBundled(AppContext.BaseDirectory), new GoogleDriveCredentialStore(), ProductionHttp)
    {
    }

    /// <summary>
    /// Injectable constructor; a null clock falls back to the system clock, which drives token
    /// expiry times.
    /// </summary>
    internal GoogleDriveConnectionClient(GoogleDriveOAuthConfiguration? configuration, IGoogleDriveCredentialStore store, HttpClient http, TimeProvider? clock = null)
    {
        _configuration = configuration;
        _store = store;
        _http = http;
        _clock = clock ?? TimeProvider.System;
    }

    public bool IsAvailable => _configuration is not null;

    public GoogleDriveConnectionState GetConnection() => GetConnection(out _);

    /// <summary>
    /// Reads the store once under the lock so the reported email and the returned DriveAccount
    /// snapshot agree; uploadAccount is null when nothing is connected or the stored credential
    /// belongs to another configuration.
    /// </summary>
    public GoogleDriveConnectionState GetConnection(out DriveAccount? uploadAccount)
    {
        lock (_gate)
        {
            string? email = ReadCredential()?.Email;
            uploadAccount = email is null ? null : new DriveAccount(this, _generation, email);
            return new GoogleDriveConnectionState(IsAvailable, email);
        }
    }

    /// <summary>
    /// Snapshots generation and email now and returns a check that can be run later; it throws
    /// AccountChanged if a connect or disconnect happened in between, or the stored email differs,
    /// including going from connected to disconnected.
    /// </summary>
    public Action CaptureConnectionCheck()
    {
        lock (_gate)
        {
            int generation = _generation;
            string? email = ReadCredential()?.Email;
            return () =>
            {
                lock (_gate)
                {
                    if (generation != _generation || email != ReadCredential()?.Email)
                    {
                        throw new GoogleDriveConnectionException(GoogleDriveConnectionError.AccountChanged);
                    }
                }
            };
        }
    }

    /// <summary>
    /// Bumping the generation in the same lock as the removal invalidates every outstanding
    /// DriveAccount, so in-flight uploads fail at their next account check.
    /// </summary>
    public void Disconnect()
    {
        lock (_gate)
        {
            _store.Remove();
            _generation++;
        }
    }

    public Task ConnectAsync(Func<Uri, CancellationToken, Task<bool>> openBrowser, CancellationToken token = default)
        => ConnectAsync(openBrowser, GoogleDriveCallbackText.English, token);

    /// <summary>
    /// Runs the browser authorization, exchanges the code for tokens, looks up the account email
    /// with the new access token, then saves the credential. The generation is re-checked after
    /// each awaited step, so a disconnect or another connect during the flow aborts it with
    /// AccountChanged instead of overwriting the newer state.
    /// </summary>
    public async Task ConnectAsync(Func<Uri, CancellationToken, Task<bool>> openBrowser, GoogleDriveCallbackText callbackText, CancellationToken token = default)
    {
        ArgumentNullException.ThrowIfNull(openBrowser);
        ArgumentNullException.ThrowIfNull(callbackText);
        GoogleDriveOAuthConfiguration configuration = RequireConfiguration();
        token.ThrowIfCancellationRequested();

        int generation;
        lock (_gate)
        {
            // Only one authorization may run at a time; the flag is cleared in the finally block
            // below on success, failure or cancellation.
            if (_authorizing)
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Busy);
            }

            _authorizing = true;
            generation = _generation;
        }

        try
        {
            // The same attempt object goes to the loopback flow and its Verifier is sent as
            // code_verifier below, tying the token exchange to that authorization request.
            GoogleDriveOAuthAttempt attempt = new();
            (string code, Uri redirectUri) = await GoogleDriveLoopback.AuthorizeAsync(configuration, attempt, openBrowser, callbackText, token).ConfigureAwait(false);
            // The browser step can take minutes; this stops here if the account state changed or
            // the token was cancelled while the user was signing in.
            RequireGeneration(generation, token);
            TokenResponse response = await RequestTokenAsync(
                configuration,
                new Dictionary<string, string>
                {
                    ["grant_type"] = "authorization_code",
                    ["code"] = code,
                    ["code_verifier"] = attempt.Verifier,
                    ["redirect_uri"] = redirectUri.AbsoluteUri,
                },
                token).ConfigureAwait(false);
            // A credential without a refresh token could not be renewed once the access token
            // expires, so the connection is refused.
            if (response.RefreshToken is null)
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Authorization);
            }

            RequireGeneration(generation, token);
            using HttpRequestMessage about = new(HttpMethod.Get, AccountEndpoint);
            about.Headers.Authorization = new AuthenticationHeaderValue("Bearer", response.AccessToken);
            AccountResponse account = await SendAsync<AccountResponse>(about, token).ConfigureAwait(false);
            if (!GoogleDriveCredential.ValidEmail(account.User?.Email))
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Response);
            }

            // ExpiresAt is the current clock time plus expires_in; with expires_in 3599 the token
            // counts as valid for 3599 seconds from now, less the one-minute margin applied in
            // GetAccessTokenAsync.
            GoogleDriveCredential credential = new(
                configuration.Fingerprint,
                account.User!.Email!,
                response.AccessToken!,
                response.RefreshToken,
                _clock.GetUtcNow().AddSeconds(response.ExpiresIn));
            // The last generation check and the save share one lock, so a disconnect cannot slip
            // in between the check and the write.
            lock (_gate)
            {
                RequireGeneration(generation, token);
                _store.Save(credential);
                _generation++;
            }
        }
        finally
        {
            lock (_gate)
            {
                _authorizing = false;
            }
        }
    }

    internal Task<string> GetAccessTokenAsync(CancellationToken token, string? rejectedToken = null)
    {
        token.ThrowIfCancellationRequested();
        return GetAccessTokenAsync(ReadAccount(), token, rejectedToken);
    }

    /// <summary>
    /// Returns a token for the account snapshot, refreshing when needed. Each refresh result is
    /// saved only if the stored credential is still exactly the one refreshed from, and an expired
    /// grant disconnects only that same credential.
    /// </summary>
    private async Task<string> GetAccessTokenAsync(DriveAccount account, CancellationToken token, string? rejectedToken = null)
    {
        GoogleDriveOAuthConfiguration configuration = RequireConfiguration();
        // All token work for this client waits here, so only one refresh request is in flight at
        // once.
        await _refreshGate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            GoogleDriveCredential current = RequireAccount(account, token);
            // The stored token is reused while it has more than one minute left and is not the
            // token the caller just saw rejected; for example a token expiring in 30 seconds, or
            // one that drew a 401, triggers a refresh.
            if (current.ExpiresAt > _clock.GetUtcNow().AddMinutes(1) && current.AccessToken != rejectedToken)
            {
                return current.AccessToken;
            }

            try
            {
                TokenResponse response = await RequestTokenAsync(
                    configuration,
                    new Dictionary<string, string>
                    {
                        ["grant_type"] = "refresh_token",
                        ["refresh_token"] = current.RefreshToken,
                    },
                    token).ConfigureAwait(false);
                // The token endpoint may omit refresh_token on refresh, in which case the existing
                // refresh token is kept.
                GoogleDriveCredential refreshed = current with
                {
                    AccessToken = response.AccessToken!,
                    RefreshToken = response.RefreshToken ?? current.RefreshToken,
                    ExpiresAt = _clock.GetUtcNow().AddSeconds(response.ExpiresIn),
                };
                lock (_gate)
                {
                    // Compares the stored credential with the one refreshed from; if another write
                    // replaced it during the request, the refreshed tokens are discarded with
                    // AccountChanged instead of overwriting it.
                    RequireCredential(current, account.Generation, token);
                    _store.Save(refreshed);
                }

                return refreshed.AccessToken;
            }
            catch (GoogleDriveConnectionException failure) when (failure.Error == GoogleDriveConnectionError.Expired)
            {
                lock (_gate)
                {
                    RequireCredential(current, account.Generation, token);
                    // Disconnect takes _gate again, which is allowed because C# locks are
                    // reentrant on the same thread; it also bumps the generation, failing all
                    // outstanding snapshots.
                    Disconnect();
                }

                throw;
            }
        }
        finally
        {
            _refreshGate.Release();
        }
    }

    private GoogleDriveOAuthConfiguration RequireConfiguration()
        => _configuration ?? throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Unavailable);

    /// <summary>
    /// A stored credential saved under a different configuration fingerprint is treated as absent,
    /// so switching OAuth clients reads as not connected.
    /// </summary>
    private GoogleDriveCredential? ReadCredential()
    {
        if (_configuration is null)
        {
            return null;
        }

        GoogleDriveCredential? credential = _store.Load();
        return credential is not null && credential.Configuration == _configuration.Fingerprint ? credential : null;
    }

    /// <summary>
    /// Snapshots the current account; throws Unavailable with no configuration and NotConnected
    /// with no matching credential.
    /// </summary>
    private DriveAccount ReadAccount()
    {
        RequireConfiguration();
        lock (_gate)
        {
            GoogleDriveCredential credential = ReadCredential()
                ?? throw new GoogleDriveConnectionException(GoogleDriveConnectionError.NotConnected);
            return new DriveAccount(this, _generation, credential.Email);
        }
    }

    /// <summary>
    /// Accepts the snapshot only if the generation is unchanged, it was issued by this client, and
    /// the stored credential still has the same email; the returned credential is what token work
    /// continues from.
    /// </summary>
    private GoogleDriveCredential RequireAccount(DriveAccount account, CancellationToken token)
    {
        lock (_gate)
        {
            RequireGeneration(account.Generation, token);
            GoogleDriveCredential? credential = ReadCredential();
            if (account.Owner != this || credential is null || credential.Email != account.Email)
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.AccountChanged);
            }

            return credential;
        }
    }

    private void RequireGeneration(int generation, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        lock (_gate)
        {
            if (_generation != generation)
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.AccountChanged);
            }
        }
    }

    /// <summary>
    /// The generation check alone cannot see a token refresh, which saves without bumping the
    /// generation, so the stored credential is compared as well.
    /// </summary>
    private void RequireCredential(GoogleDriveCredential current, int generation, CancellationToken token)
    {
        RequireGeneration(generation, token);
        if (ReadCredential() != current)
        {
            throw new GoogleDriveConnectionException(GoogleDriveConnectionError.AccountChanged);
        }
    }

    /// <summary>
    /// Adds the client id and secret to the caller's dictionary, posts it as a form body, and
    /// rejects any reply that does not look like a usable bearer token.
    /// </summary>
    private async Task<TokenResponse> RequestTokenAsync(GoogleDriveOAuthConfiguration config, Dictionary<string, string> fields, CancellationToken token)
    {
        fields["client_id"] = config.ClientId;
        fields["client_secret"] = config.ClientSecret;
        using HttpRequestMessage request = new(HttpMethod.Post, TokenEndpoint)
        {
            Content = new FormUrlEncodedContent(fields),
        };
        TokenResponse response = await SendAsync<TokenResponse>(request, token).ConfigureAwait(false);
        // Any failed check throws Authorization. expires_in must be above zero and at most
        // 31536000 seconds (365 days); the IsFinite test catches NaN, which passes the range
        // pattern. A scope, if present, must be exactly the drive.file scope, so "drive.file
        // openid" or an empty list both fail.
        if (!GoogleDriveCredential.ValidToken(response.AccessToken) ||
            response.RefreshToken is { } refresh && !GoogleDriveCredential.ValidToken(refresh) ||
            response.ExpiresIn is <= 0 or > 31536000 ||
            !double.IsFinite(response.ExpiresIn) ||
            response.TokenType is { } type && !type.Equals("Bearer", StringComparison.OrdinalIgnoreCase) ||
            response.Scope is { } scope && !scope.Split(' ', StringSplitOptions.RemoveEmptyEntries).SequenceEqual(new[] { "https://www.googleapis.com/auth/drive.file" }))
        {
            throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Authorization);
        }

        return response;
    }

    /// <summary>
    /// Sends token and account requests with a 60-second deadline and maps status codes to
    /// connection errors.
    /// </summary>
    private Task<T> SendAsync<T>(HttpRequestMessage request, CancellationToken token)
        => SendAsync<T>(
            request,
            TimeSpan.FromSeconds(60),
            async (response, deadline) =>
            {
                HttpStatusCode status = response.StatusCode;
                // Only a 400 from the token endpoint is checked for invalid_grant, which becomes
                // Expired so GetAccessTokenAsync can disconnect; any other 400 falls through to
                // the Http error below.
                if (request.RequestUri == TokenEndpoint && status == HttpStatusCode.BadRequest &&
                    (await ReadJsonAsync<TokenError>(response, deadline).ConfigureAwait(false)).Error == "invalid_grant")
                {
                    throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Expired);
                }

                // These endpoints answer 200 on success, so any other status, including other 2xx
                // codes, is reported as Http with the code.
                if (status != HttpStatusCode.OK)
                {
                    throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Http, (int)status);
                }

                return await ReadJsonAsync<T>(response, deadline).ConfigureAwait(false);
            },
            token);

    /// <summary>
    /// Sends a request under a deadline linked to the caller's token and passes the response to
    /// read; the response is disposed only after read finishes.
    /// </summary>
    private async Task<T> SendAsync<T>(
        HttpRequestMessage request,
        TimeSpan timeout,
        Func<HttpResponseMessage, CancellationToken, Task<T>> read,
        CancellationToken token)
    {
        using CancellationTokenSource deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
        // The deadline is what enforces timeouts, because the production HttpClient has none of
        // its own.
        deadline.CancelAfter(timeout);
        try
        {
            using HttpResponseMessage response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, deadline.Token).ConfigureAwait(false);
            return await read(response, deadline.Token).ConfigureAwait(false);
        }
        catch (JsonException)
        {
            throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Response);
        }
        catch (Exception failure) when (failure is HttpRequestException or IOException ||
                                        failure is OperationCanceledException && !token.IsCancellationRequested)
        {
            throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Unavailable);
        }
    }

    /// <summary>
    /// Reads at most MaximumResponseBytes into a buffer, parses it as JSON, and rejects oversized
    /// bodies, null results and unparsable data; JsonException is turned into Response by
    /// SendAsync.
    /// </summary>
    private static async Task<T> ReadJsonAsync<T>(HttpResponseMessage response, CancellationToken token, bool acceptCompletedReceipt = false)
    {
        long? length = response.Content.Headers.ContentLength;
        if (length > MaximumResponseBytes)
        {
            throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Response);
        }

        await using Stream content = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
        // The buffer is one byte larger than the limit, so filling it proves the body is too long.
        // With Content-Length 100 the buffer holds 101 bytes; without a length it holds 1048577.
        byte[] bytes = new byte[(int)length.GetValueOrDefault(MaximumResponseBytes) + 1];
        try
        {
            // With throwOnEndOfStream false the read stops early at end of stream, so a short body
            // returns its true byte count.
            int read = await content.ReadAtLeastAsync(bytes, bytes.Length, throwOnEndOfStream: false, token).ConfigureAwait(false);
            if (read >= bytes.Length)
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Response);
            }

            // An upload receipt is still parsed after cancellation, because the file already
            // exists on Drive and dropping its id would lose track of it.
            if (!acceptCompletedReceipt)
            {
                token.ThrowIfCancellationRequested();
            }

            T? value = JsonSerializer.Deserialize<T>(bytes.AsSpan(0, read));
            if (value is null)
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Response);
            }

            return value;
        }
        finally
        {
            // The buffer may hold access or refresh tokens, so it is wiped whether parsing
            // succeeded or not.
            CryptographicOperations.ZeroMemory(bytes);
        }
    }

    /// <summary>
    /// With no account given, the current account is snapshotted now; the job then stays bound to
    /// that snapshot for all later calls.
    /// </summary>
    public DocumentUploadJob CreateDocumentUploadJob(DriveExportArtifact artifact, string title, DriveAccount? account = null)
        => new(this, artifact, title, account ?? ReadAccount());

    /// <summary>
    /// Re-checks a converted document against Drive before it is used again; the file must still
    /// exist, be untrashed and keep its content type.
    /// </summary>
    public Task<GoogleDriveFile> ResolveConvertedDocumentAsync(GoogleDriveFile file, DriveAccount account, CancellationToken token = default)
        => ResolveUploadedFileAsync(file, account, true, token);

    public TutorialUploadJob CreateTutorialUploadJob(DriveExportArtifact artifact, DriveAccount? account = null)
        => new(this, artifact, account ?? ReadAccount());

    public Task<GoogleDriveFile> ResolveUploadedTutorialAsync(GoogleDriveFile file, DriveAccount account, CancellationToken token = default)
        => ResolveUploadedFileAsync(file, account, false, token);

    public DriveAccount CaptureUploadAccount() => ReadAccount();

    public void RequireUploadAccount(DriveAccount account, CancellationToken token = default)
        => RequireAccount(account, token);

    /// <summary>
    /// Fails with AccountChanged when the connected account's email is not the one the caller
    /// expects.
    /// </summary>
    public DriveAccount CaptureUploadAccount(string expectedEmail)
    {
        DriveAccount account = ReadAccount();
        if (account.Email != expectedEmail)
        {
            throw new GoogleDriveConnectionException(GoogleDriveConnectionError.AccountChanged);
        }

        return account;
    }

    /// <summary>
    /// Starts a resumable upload by posting the metadata body with the artifact's type and length
    /// in the X-Upload headers; the returned Location header is the session URI, accepted only if
    /// IsUploadUri passes.
    /// </summary>
    private Task<Uri> BeginUploadSessionAsync(DriveExportArtifact artifact, string fields, object body, DriveAccount account, CancellationToken token)
    {
        Uri endpoint = new($"https://{DriveHost}{UploadPath}?uploadType=resumable&fields={fields}");
        return RequestDriveAsync<Uri>(
            () => new HttpRequestMessage(HttpMethod.Post, endpoint)
            {
                Content = JsonContent.Create(body),
                Headers =
                {
                    { "X-Upload-Content-Type", artifact.ContentType },
                    { "X-Upload-Content-Length", artifact.Length.ToString(CultureInfo.InvariantCulture) },
                },
            },
            static (response, _) =>
            {
                CheckSuccess(response);
                Uri? location = response.Headers.Location;
                if (location is null || !IsUploadUri(location))
                {
                    throw new GoogleDriveConnectionException(GoogleDriveConnectionError.UnsafeUploadUrl);
                }

                return Task.FromResult(location);
            },
            DriveRequestTimeout,
            account,
            artifact.RequireCurrentAccess,
            token);
    }

    /// <summary>
    /// PUTs the artifact body to the session, from offset when resuming. The request is flagged as
    /// a receipt, so a successful reply is kept even if the artifact access check would now fail.
    /// </summary>
    private Task<UploadedFile> SendUploadContentAsync(
        DriveExportArtifact artifact,
        Uri session,
        long? offset,
        DriveAccount account,
        Action begin,
        Action<long> bytesWritten,
        Action confirm,
        CancellationToken token)
    {
        if (!IsUploadUri(session))
        {
            throw new GoogleDriveConnectionException(GoogleDriveConnectionError.UnsafeUploadUrl);
        }

        return RequestDriveAsync<UploadedFile>(
            () => new HttpRequestMessage(HttpMethod.Put, session)
            {
                Content = new DriveFileContent(
                    artifact,
                    offset,
                    token,
                    () => RequireGeneration(account.Generation, token),
                    begin,
                    bytesWritten),
            },
            async (response, readToken) =>
            {
                CheckSuccess(response);
                // confirm runs before the body is read, so progress shows the confirming phase
                // while the receipt downloads.
                confirm();
                return await ReadJsonAsync<UploadedFile>(response, readToken, acceptCompletedReceipt: true).ConfigureAwait(false);
            },
            TimeSpan.FromSeconds(300),
            account,
            artifact.RequireCurrentAccess,
            token,
            returnsUploadReceipt: true);
    }

    private Task<UploadSessionStatus> ProbeUploadSessionAsync(
        Uri session,
        long length,
        DriveAccount account,
        Action authorize,
        GoogleDriveConnectionError invalidRange,
        CancellationToken token)
    {
        if (!IsUploadUri(session))
        {
            throw new GoogleDriveConnectionException(GoogleDriveConnectionError.UnsafeUploadUrl);
        }

        return RequestDriveAsync<UploadSessionStatus>(
            () =>
            {
                ByteArrayContent content = new(Array.Empty<byte>());
                content.Headers.ContentRange = new ContentRangeHeaderValue(length);
                return new HttpRequestMessage(HttpMethod.Put, session) { Content = content };
            },
            async (response, readToken) =>
            {
                // 404 and 410 mean the session is gone; both fields null tell the caller neither a
                // file nor a resume offset exists.
                if (response.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.Gone)
                {
                    return new UploadSessionStatus(null, null);
                }

                // 308 means the upload is incomplete, and the Range header says how many bytes
                // Drive holds.
                if (response.StatusCode == HttpStatusCode.PermanentRedirect)
                {
                    return new UploadSessionStatus(null, ReadUploadOffset(response, length, invalidRange));
                }

                CheckSuccess(response);
                // A success reply here means Drive already finished the upload, and its body is
                // the file record.
                return new UploadSessionStatus(await ReadJsonAsync<UploadedFile>(response, readToken).ConfigureAwait(false), null);
            },
            DriveRequestTimeout,
            account,
            authorize,
            token);
    }

    /// <summary>
    /// Turns the Range header of a 308 probe into the next byte to send. No header means nothing
    /// stored, so upload restarts at 0; "bytes=0-499" gives 500.
    /// </summary>
    private static long ReadUploadOffset(HttpResponseMessage response, long length, GoogleDriveConnectionError invalidRange)
    {
        if (!response.Headers.TryGetValues("Range", out IEnumerable<string>? values))
        {
            return 0;
        }

        // Taking two values is enough to tell a single Range value from several, which are
        // rejected.
        string[] ranges = values.Take(2).ToArray();
        // The last stored byte must be below length - 1; a 308 claiming every byte is stored, or a
        // range not starting at 0, throws the caller's invalidRange error.
        if (ranges is not [{ } range] ||
            !range.StartsWith("bytes=0-", StringComparison.Ordinal) ||
            !long.TryParse(range.AsSpan("bytes=0-".Length), NumberStyles.None, CultureInfo.InvariantCulture, out long last) ||
            last < 0 ||
            last >= length - 1)
        {
            throw new GoogleDriveConnectionException(invalidRange);
        }

        return last + 1;
    }

    /// <summary>
    /// Sends an authorized Drive request built by create, checking the account and the caller's
    /// authorize hook before reading the response and again after.
    /// </summary>
    private async Task<T> RequestDriveAsync<T>(
        Func<HttpRequestMessage> create,
        Func<HttpResponseMessage, CancellationToken, Task<T>> read,
        TimeSpan timeout,
        DriveAccount account,
        Action authorize,
        CancellationToken token,
        bool returnsUploadReceipt = false)
    {
        // Checks the account snapshot, then the caller's hook unless the response is an upload
        // receipt.
        void Authorize(bool receipt = false)
        {
            RequireAccount(account, token);
            if (!receipt)
            {
                authorize();
            }
        }

        async Task<T> ReadAuthorizedAsync(HttpResponseMessage response, CancellationToken readToken)
        {
            // A successful upload reply skips the hook, so a file that Drive already created is
            // not discarded because the local artifact check now fails.
            bool receipt = returnsUploadReceipt && response.IsSuccessStatusCode;
            Authorize(receipt);
            // 401 is thrown before reading so the retry loop below can refresh the token.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Http, (int)response.StatusCode);
            }

            T result = await read(response, readToken).ConfigureAwait(false);
            if (receipt)
            {
                // Passing no token keeps a cancellation from discarding the receipt; only an
                // account change still rejects it.
                RequireAccount(account, CancellationToken.None);
            }
            else
            {
                Authorize();
            }

            return result;
        }

        string? accessToken = null;
        // The first pass sends no rejected token; after a 401 the second pass hands the rejected
        // token to GetAccessTokenAsync, forcing a refresh, and a second 401 propagates. create
        // runs on every pass because a sent HttpRequestMessage cannot be sent again.
        for (int attempt = 0; ; attempt++)
        {
            accessToken = await GetAccessTokenAsync(account, token, accessToken).ConfigureAwait(false);
            using HttpRequestMessage request = create();
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            try
            {
                return await SendAsync<T>(request, timeout, ReadAuthorizedAsync, token).ConfigureAwait(false);
            }
            catch (GoogleDriveConnectionException failure) when (attempt == 0 && failure.StatusCode == (int)HttpStatusCode.Unauthorized)
            {
            }
        }
    }

    /// <summary>
    /// Checks an earlier upload result against Drive and returns it refreshed with the current
    /// name; a missing or changed file throws the document or file unavailable error.
    /// </summary>
    private async Task<GoogleDriveFile> ResolveUploadedFileAsync(GoogleDriveFile file, DriveAccount account, bool isDocument, CancellationToken token)
    {
        GoogleDriveConnectionError unavailable = isDocument
            ? GoogleDriveConnectionError.DocumentUnavailable
            : GoogleDriveConnectionError.FileUnavailable;
        string host = isDocument ? "docs.google.com" : "drive.google.com";
        // The id is validated before it is placed in the request path, and the URL host must match
        // the expected kind, docs.google.com for documents and drive.google.com for plain files.
        if (!ValidFileId(file.Id) || !file.Url.Host.Equals(host, StringComparison.Ordinal))
        {
            throw new GoogleDriveConnectionException(unavailable);
        }

        Uri endpoint = new($"https://{DriveHost}/drive/v3/files/{file.Id}?fields=id,name,mimeType,trashed&supportsAllDrives=true");
        UploadedFile remote = await RequestDriveAsync<UploadedFile>(
            () => new HttpRequestMessage(HttpMethod.Get, endpoint),
            async (response, readToken) =>
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new GoogleDriveConnectionException(unavailable);
                }

                CheckSuccess(response);
                return await ReadJsonAsync<UploadedFile>(response, readToken).ConfigureAwait(false);
            },
            DriveRequestTimeout,
            account,
            () => token.ThrowIfCancellationRequested(),
            token).ConfigureAwait(false);

        // Trashed must be exactly false; a missing value fails like true, as does a changed
        // content type.
        if (remote.Id != file.Id ||
            remote.Name is not { Length: > 0 } name ||
            remote.MimeType != file.ContentType ||
            remote.Trashed != false)
        {
            throw new GoogleDriveConnectionException(unavailable);
        }

        return new GoogleDriveFile(file.Id, name, file.ContentType, isDocument);
    }

    /// <summary>
    /// Accepts 1 to 256 ASCII letters, digits, hyphens and underscores, so the id can go into a URL
    /// path or query unescaped.
    /// </summary>
    private static bool ValidFileId(string id)
        => id.Length is > 0 and <= 256 &&
           id.All(character => char.IsAsciiLetterOrDigit(character) || character is '-' or '_');

    /// <summary>
    /// Accepts only an https URI on the Drive host and default port with the upload path, no user
    /// info and no fragment; this keeps bearer tokens from going to any other address.
    /// </summary>
    private static bool IsUploadUri(Uri uri)
    {
        if (uri.IsAbsoluteUri &&
            uri.Scheme == Uri.UriSchemeHttps &&
            uri.IdnHost == DriveHost &&
            uri.IsDefaultPort &&
            uri.UserInfo.Length == 0 &&
            uri.Fragment.Length == 0 &&
            uri.AbsolutePath == UploadPath)
        {
            // Query includes its leading "?", so a bare "?" (length 1) is rejected along with
            // queries longer than 4096 characters.
            int length = uri.Query.Length;
            return length > 1 && length <= 4096;
        }

        return false;
    }

    private static void CheckSuccess(HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
        {
            throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Http, (int)response.StatusCode);
        }
    }

    /// <summary>
    /// ToString returns a fixed string, so formatting the record does not print the tokens it
    /// holds.
    /// </summary>
    private sealed record TokenResponse(
        [property: JsonPropertyName("access_token")] string? AccessToken,
        [property: JsonPropertyName("refresh_token")] string? RefreshToken,
        [property: JsonPropertyName("expires_in")] double ExpiresIn,
        [property: JsonPropertyName("scope")] string? Scope,
        [property: JsonPropertyName("token_type")] string? TokenType)
    {
        public override string ToString() => "TokenResponse";
    }

    private sealed record TokenError([property: JsonPropertyName("error")] string? Error);

    private sealed record AccountResponse([property: JsonPropertyName("user")] AccountUser? User);

    private sealed record AccountUser([property: JsonPropertyName("emailAddress")] string? Email);

    /// <summary>
    /// Snapshot of which client, generation and email an operation was started for; RequireAccount
    /// compares all three against the current state.
    /// </summary>
    public sealed class DriveAccount
    {
        internal DriveAccount(GoogleDriveConnectionClient owner, int generation, string email)
        {
            Owner = owner;
            Generation = generation;
            Email = email;
        }

        internal GoogleDriveConnectionClient Owner { get; }

        internal int Generation { get; }

        internal string Email { get; }
    }

    /// <summary>
    /// Uploads a Word document as a new Google document through one resumable session. A request id
    /// stored in appProperties lets a retry find the document when the upload receipt was lost.
    /// </summary>
    public sealed class DocumentUploadJob
    {
        private readonly GoogleDriveConnectionClient _client;
        private readonly DriveExportArtifact _artifact;
        private readonly DriveAccount _account;
        /// <summary>
        /// Fixed for the job's lifetime, so every retry searches for and verifies the same
        /// document.
        /// </summary>
        private readonly string _requestId = Guid.NewGuid().ToString("D").ToUpperInvariant();
        private readonly string _title;
        /// <summary>
        /// Session URI from the last call, kept so a retry can probe and resume it instead of
        /// starting over.
        /// </summary>
        private Uri? _session;
        private GoogleDriveFile? _completed;
        private int _busy;
        private bool _awaitingReceipt;
        /// <summary>
        /// Starts at -1 so the first transfer start makes it 0; progress reports clamp it to 0
        /// until then.
        /// </summary>
        private int _transferAttempt = -1;

        internal DocumentUploadJob(GoogleDriveConnectionClient client, DriveExportArtifact artifact, string title, DriveAccount account)
        {
            ArgumentNullException.ThrowIfNull(artifact);
            ArgumentNullException.ThrowIfNull(title);

            // Only a .docx artifact is accepted, because Drive converts it to the Google document
            // type set in the upload metadata.
            if (artifact.ContentType != "application/vnd.openxmlformats-officedocument.wordprocessingml.document")
            {
                throw new ArgumentException("Google Docs conversion requires a rendered Word document.", nameof(artifact));
            }

            artifact.RequireCurrentAccess();
            client.RequireAccount(account, CancellationToken.None);
            _client = client;
            _artifact = artifact;
            _account = account;
            _title = title;
        }

        /// <summary>
        /// True once the whole body was sent but no verified document has been recorded, which is
        /// when a retry can confirm the upload by lookup.
        /// </summary>
        public bool CanConfirmReceipt => _awaitingReceipt && _completed is null;

        public async Task<GoogleDriveFile> UploadAsync(IProgress<GoogleDriveUploadProgress>? progress = null, CancellationToken token = default)
        {
            // A second concurrent call fails with Busy; a call after success returns the recorded
            // document without contacting Drive.
            lock (_client._gate)
            {
                if (_busy != 0)
                {
                    throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Busy);
                }

                if (_completed is { } completed)
                {
                    return completed;
                }

                _busy = 1;
            }

            try
            {
                bool sentFullBody = false;

                void RecordTransfer(GoogleDriveUploadPhase phase, long sent)
                    => progress?.Report(new GoogleDriveUploadProgress(
                        phase,
                        sent,
                        _artifact.Length,
                        Math.Max(0, _transferAttempt)));

                // Reaching the full length marks the body as delivered, after which a lost session
                // leads to a search by request id instead of a second upload.
                void RecordBytes(long sent)
                {
                    if (sent == _artifact.Length)
                    {
                        _awaitingReceipt = sentFullBody = true;
                    }
                    RecordTransfer(GoogleDriveUploadPhase.Uploading, sent);
                }

                long? offset = null;
                UploadSessionStatus? status = null;
                // Only a retry has a session; the probe returns a finished file, a resume offset,
                // or neither if the session is gone.
                if (_session is { } previous)
                {
                    status = await _client.ProbeUploadSessionAsync(
                        previous,
                        _artifact.Length,
                        _account,
                        () => RequireLookupAccess(token),
                        GoogleDriveConnectionError.InvalidResumeOffset,
                        token).ConfigureAwait(false);
                    offset = status.Offset;
                }

                GoogleDriveFile file;
                // Three outcomes: the probe already holds the finished file; the session is gone
                // after the full body was sent, so the document is searched for; otherwise the
                // body is sent from the resume offset or through a new session.
                if (status?.File is { } received)
                {
                    file = VerifyDocument(received);
                }
                else if (status is { Offset: null } && _awaitingReceipt)
                {
                    RecordTransfer(GoogleDriveUploadPhase.Confirming, _artifact.Length);
                    file = await FindDocumentAsync(token).ConfigureAwait(false);
                }
                else
                {
                    // No offset means a first call or a session that disappeared before the body
                    // was fully sent, so a new session is started.
                    if (offset is null)
                    {
                        var body = new
                        {
                            name = _title,
                            mimeType = GoogleDocumentContentType,
                            appProperties = new Dictionary<string, string>
                            {
                                [DocumentRequestProperty] = _requestId,
                            },
                        };
                        _session = await _client.BeginUploadSessionAsync(_artifact, DocumentFields, body, _account, token).ConfigureAwait(false);
                    }

                    UploadedFile uploaded = await _client.SendUploadContentAsync(
                        _artifact,
                        _session!,
                        offset,
                        _account,
                        () =>
                        {
                            // Counts each body transfer, which progress reports as the attempt
                            // number.
                            _transferAttempt++;
                            RecordTransfer(GoogleDriveUploadPhase.Uploading, offset.GetValueOrDefault());
                        },
                        RecordBytes,
                        () => RecordTransfer(GoogleDriveUploadPhase.Confirming, _artifact.Length),
                        token).ConfigureAwait(false);
                    file = VerifyDocument(uploaded);
                }

                _completed = file;
                return file;
            }
            finally
            {
                lock (_client._gate)
                {
                    _busy = 0;
                }
            }
        }

        /// <summary>
        /// Once the whole body was sent, the local artifact check is skipped, so a finished upload
        /// can still be confirmed even if the artifact is no longer accessible.
        /// </summary>
        private void RequireLookupAccess(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (!_awaitingReceipt)
            {
                _artifact.RequireCurrentAccess();
            }
        }

        /// <summary>
        /// Searches untrashed files by the job's request id; pageSize 2 lets a second match show up
        /// so an ambiguous result is refused.
        /// </summary>
        private async Task<GoogleDriveFile> FindDocumentAsync(CancellationToken token)
        {
            string query = Uri.EscapeDataString(
                $"trashed = false and appProperties has {{ key='{DocumentRequestProperty}' and value='{_requestId}' }}");
            Uri endpoint = new(
                $"https://{DriveHost}/drive/v3/files?q={query}&fields=incompleteSearch,nextPageToken,files({DocumentFields})&pageSize=2");
            DocumentSearch search = await _client.RequestDriveAsync<DocumentSearch>(
                () => new HttpRequestMessage(HttpMethod.Get, endpoint),
                static async (reply, readToken) =>
                {
                    CheckSuccess(reply);
                    return await ReadJsonAsync<DocumentSearch>(reply, readToken).ConfigureAwait(false);
                },
                DriveRequestTimeout,
                _account,
                () => RequireLookupAccess(token),
                token).ConfigureAwait(false);

            // Only a complete search with exactly one match confirms the document; anything else
            // throws DocumentUnconfirmed.
            if (search.IncompleteSearch || search.NextPageToken is not null || search.Files is not [{ } file])
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.DocumentUnconfirmed);
            }

            return VerifyDocument(file);
        }

        /// <summary>
        /// Trashed documents throw DocumentUnavailable; any other mismatch in id, name, type or
        /// request id throws DocumentUnconfirmed.
        /// </summary>
        private GoogleDriveFile VerifyDocument(UploadedFile file)
        {
            if (file.Trashed == true)
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.DocumentUnavailable);
            }

            if (file.Id is not { } id || !ValidFileId(id) ||
                file.Name is not { Length: > 0 } title || file.MimeType != GoogleDocumentContentType ||
                file.Trashed != false ||
                file.Properties?.GetValueOrDefault(DocumentRequestProperty) != _requestId)
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.DocumentUnconfirmed);
            }

            return new GoogleDriveFile(id, title, GoogleDocumentContentType, true);
        }
    }

    private sealed record DocumentSearch(
        [property: JsonPropertyName("files")] UploadedFile[]? Files,
        [property: JsonPropertyName("nextPageToken")] string? NextPageToken,
        [property: JsonPropertyName("incompleteSearch")] bool IncompleteSearch);

    /// <summary>
    /// Uploads a non-Word artifact as a plain file under an id reserved beforehand, so a retry can
    /// fetch the file by that id to confirm a lost receipt.
    /// </summary>
    public sealed class TutorialUploadJob
    {
        private readonly GoogleDriveConnectionClient _client;
        private readonly DriveExportArtifact _artifact;
        private readonly DriveAccount _account;
        private string? _fileId;
        private Uri? _session;
        private GoogleDriveFile? _completed;
        private int _busy;
        private bool _awaitingReceipt;
        private int _transferAttempt = -1;

        internal TutorialUploadJob(GoogleDriveConnectionClient client, DriveExportArtifact artifact, DriveAccount account)
        {
            ArgumentNullException.ThrowIfNull(artifact);
            // Word documents go through DocumentUploadJob for conversion, so they are refused
            // here.
            if (artifact.ContentType == "application/vnd.openxmlformats-officedocument.wordprocessingml.document")
            {
                throw new ArgumentException("A screenshot reply needs a Google document conversion.", nameof(artifact));
            }

            artifact.RequireCurrentAccess();
            _client = client;
            _artifact = artifact;
            client.RequireAccount(account, CancellationToken.None);
            _account = account;
        }

        public bool CanConfirmReceipt => _awaitingReceipt && _completed is null;

        public async Task<GoogleDriveFile> UploadAsync(IProgress<GoogleDriveUploadProgress>? progress = null, CancellationToken token = default)
        {
            lock (_client._gate)
            {
                if (_busy != 0)
                {
                    throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Busy);
                }

                if (_completed is { } completed)
                {
                    return completed;
                }

                _busy = 1;
            }

            try
            {
                // The id is reserved once and kept in _fileId, so every retry targets the same
                // file.
                string id = _fileId ??= await GenerateFileIdAsync(token).ConfigureAwait(false);

                bool sentFullBody = false;

                void RecordTransfer(GoogleDriveUploadPhase phase, long sent)
                    => progress?.Report(new GoogleDriveUploadProgress(
                        phase,
                        sent,
                        _artifact.Length,
                        Math.Max(0, _transferAttempt)));

                void BeginTransfer(long start)
                {
                    _transferAttempt++;
                    RecordTransfer(GoogleDriveUploadPhase.Uploading, start);
                }

                void RecordBytes(long sent)
                {
                    if (sent == _artifact.Length)
                    {
                        _awaitingReceipt = sentFullBody = true;
                    }
                    RecordTransfer(GoogleDriveUploadPhase.Uploading, sent);
                }

                long? offset = null;
                UploadSessionStatus? status = null;
                if (_session is { } previous)
                {
                    status = await _client.ProbeUploadSessionAsync(
                        previous,
                        _artifact.Length,
                        _account,
                        _artifact.RequireCurrentAccess,
                        GoogleDriveConnectionError.InvalidResumeOffset,
                        token).ConfigureAwait(false);
                    offset = status.Offset;
                }

                // With no file and no resume offset, the session is gone or never existed; if the
                // body had been fully sent, the reserved id is looked up first, and a new session
                // is started only when that finds nothing.
                UploadedFile? remote = status?.File;
                if (remote is null && offset is null)
                {
                    if (_awaitingReceipt)
                    {
                        RecordTransfer(GoogleDriveUploadPhase.Confirming, _artifact.Length);
                        remote = await FindFileAsync(id, token, receiptOnly: true).ConfigureAwait(false);
                    }

                    if (remote is null)
                    {
                        _session = await BeginUploadAsync(id, token).ConfigureAwait(false);
                    }
                }

                // Sent from the probed offset when resuming, or from the start through the new
                // session.
                if (remote is null)
                {
                    remote = await _client.SendUploadContentAsync(
                        _artifact,
                        _session!,
                        offset,
                        _account,
                        () => BeginTransfer(offset.GetValueOrDefault()),
                        RecordBytes,
                        () => RecordTransfer(GoogleDriveUploadPhase.Confirming, _artifact.Length),
                        token).ConfigureAwait(false);
                }

                // Every path, including a probe result or a lookup, passes the same verification
                // against the artifact.
                GoogleDriveFile file = VerifyFile(remote, id);
                _completed = file;
                return file;
            }
            finally
            {
                lock (_client._gate)
                {
                    _busy = 0;
                }
            }
        }

        /// <summary>
        /// Asks Drive to reserve one file id; the reply must hold exactly one id that passes
        /// ValidFileId, otherwise Response is thrown.
        /// </summary>
        private async Task<string> GenerateFileIdAsync(CancellationToken token)
        {
            var reply = await RequestAsync(
                () => new HttpRequestMessage(HttpMethod.Get, GenerateFileIdUri),
                async (response, readToken) =>
                {
                    CheckSuccess(response);
                    return await ReadJsonAsync<GeneratedIds>(response, readToken).ConfigureAwait(false);
                },
                DriveRequestTimeout,
                token).ConfigureAwait(false);
            if (reply.Ids is not [{ } id] || !ValidFileId(id))
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Response);
            }
            return id;
        }

        /// <summary>
        /// Fetches the file by its reserved id and yields null on 404. A receipt-only lookup checks
        /// cancellation alone rather than artifact access.
        /// </summary>
        private Task<UploadedFile?> FindFileAsync(string id, CancellationToken token, bool receiptOnly)
        {
            var endpoint = new Uri($"https://{DriveHost}/drive/v3/files/{id}?fields={UploadFields}");
            return _client.RequestDriveAsync<UploadedFile?>(
                () => new HttpRequestMessage(HttpMethod.Get, endpoint),
                async (response, readToken) =>
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    CheckSuccess(response);
                    return await ReadJsonAsync<UploadedFile>(response, readToken).ConfigureAwait(false);
                },
                DriveRequestTimeout,
                _account,
                receiptOnly ? token.ThrowIfCancellationRequested : _artifact.RequireCurrentAccess,
                token);
        }

        /// <summary>
        /// Passing the reserved id in the metadata creates the file under that id; the stored
        /// SHA-256 is checked again in VerifyFile.
        /// </summary>
        private Task<Uri> BeginUploadAsync(string id, CancellationToken token)
        {
            var body = new
            {
                id,
                name = _artifact.FileName,
                mimeType = _artifact.ContentType,
                appProperties = new Dictionary<string, string>
                {
                    ["valtevikSHA256"] = _artifact.Sha256,
                },
            };
            return _client.BeginUploadSessionAsync(_artifact, UploadFields, body, _account, token);
        }

        /// <summary>
        /// Routes requests through the client using this job's account and the artifact access
        /// check as the authorize hook.
        /// </summary>
        private Task<T> RequestAsync<T>(
            Func<HttpRequestMessage> create,
            Func<HttpResponseMessage, CancellationToken, Task<T>> read,
            TimeSpan timeout,
            CancellationToken token)
            => _client.RequestDriveAsync(create, read, timeout, _account, _artifact.RequireCurrentAccess, token);

        /// <summary>
        /// A trashed file throws FileUnavailable; any difference in id, name, type, size, MD5
        /// (compared case-insensitively) or stored SHA-256 throws Duplicate. Size is compared as
        /// the decimal string Drive returns.
        /// </summary>
        private GoogleDriveFile VerifyFile(UploadedFile remote, string id)
        {
            if (remote.Trashed == true)
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.FileUnavailable);
            }

            if (remote.Id != id ||
                remote.Name is not { Length: > 0 } name ||
                remote.MimeType != _artifact.ContentType ||
                remote.Trashed != false ||
                remote.Size != _artifact.Length.ToString(CultureInfo.InvariantCulture) ||
                !string.Equals(remote.Md5, _artifact.Md5, StringComparison.OrdinalIgnoreCase) ||
                remote.Properties?.GetValueOrDefault("valtevikSHA256") != _artifact.Sha256)
            {
                throw new GoogleDriveConnectionException(GoogleDriveConnectionError.Duplicate);
            }
            return new GoogleDriveFile(id, remote.Name, _artifact.ContentType, false);
        }
    }

    private sealed record GeneratedIds([property: JsonPropertyName("ids")] string[]? Ids);

    /// <summary>
    /// Streams the artifact from an offset as a request body, running the authorize callback before
    /// writing and handing it to the artifact's writer together with the byte counter.
    /// </summary>
    private sealed class DriveFileContent : HttpContent
    {
        private readonly DriveExportArtifact _artifact;
        private readonly CancellationToken _operation;
        private readonly Action _authorize;
        private readonly Action _started;
        private readonly long _offset;
        private readonly Action<long> _bytesWritten;

        internal DriveFileContent(
            DriveExportArtifact artifact,
            long? offset,
            CancellationToken operation,
            Action authorize,
            Action started,
            Action<long> bytesWritten)
        {
            _artifact = artifact;
            // A null offset means a fresh upload starting at byte 0 with no Content-Range header.
            _offset = offset ?? 0;
            _operation = operation;
            _authorize = authorize;
            _started = started;
            _bytesWritten = bytesWritten;
            Headers.ContentType = new MediaTypeHeaderValue(artifact.ContentType);
            if (offset is { } start)
            {
                // When resuming, the header names the remaining range; for a 1000-byte artifact at
                // offset 400 it is "bytes 400-999/1000", and TryComputeLength reports 600.
                Headers.ContentRange = new ContentRangeHeaderValue(start, artifact.Length - 1, artifact.Length);
            }
        }

        /// <summary>
        /// The overload without a token uses the operation token captured at construction, so
        /// cancellation still reaches the write.
        /// </summary>
        protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context)
            => WriteAsync(stream, _operation);

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context, CancellationToken cancellationToken)
            => WriteAsync(stream, cancellationToken);

        /// <summary>
        /// Checks the account and artifact before reporting the transfer as started, so a refused
        /// transfer never counts as an attempt.
        /// </summary>
        private Task WriteAsync(Stream stream, CancellationToken token)
        {
            _authorize();
            _artifact.RequireCurrentAccess();
            _started();
            return _artifact.WriteAsync(stream, _offset, _authorize, _bytesWritten, token);
        }

        protected override bool TryComputeLength(out long length)
        {
            length = _artifact.Length - _offset;
            return true;
        }
    }

    /// <summary>
    /// File is set when the upload is complete, Offset when it is resumable, and both are null when
    /// the session no longer exists.
    /// </summary>
    private sealed record UploadSessionStatus(UploadedFile? File, long? Offset);

    /// <summary>
    /// Drive metadata as returned; every field is nullable so missing values fail verification
    /// instead of failing deserialization.
    /// </summary>
    private sealed record UploadedFile(
        [property: JsonPropertyName("id")] string? Id,
        [property: JsonPropertyName("name")] string? Name,
        [property: JsonPropertyName("size")] string? Size,
        [property: JsonPropertyName("mimeType")] string? MimeType,
        [property: JsonPropertyName("md5Checksum")] string? Md5,
        [property: JsonPropertyName("appProperties")] Dictionary<string, string>? Properties,
        [property: JsonPropertyName("trashed")] bool? Trashed);
}
