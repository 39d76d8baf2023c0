using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;

namespace ValteVik.Windows.Update;

/// <summary>
/// Reads the update feed, a small JSON document:
/// {"version":"1.4.0.0","publisher":"CN=…","manifest":"https://…/ValteVik.appinstaller","manualHandoff":true}.
/// "manifest" names the App Installer file that is handed to App Installer; a feed without
/// "manualHandoff" (a legacy feed) reports its version but offers no install.
/// </summary>
public sealed class UpdateFeedClient
{
    public static Uri SetupDownloadUri { get; } = new("https://product.example/download/");
    /// <summary>Injected as assembly metadata ("ValteVikUpdateFeed") like the activation service address.</summary>
    public static Uri DefaultFeedUri { get; } = new(
        typeof(UpdateFeedClient).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(static attribute => attribute.Key == "ValteVikUpdateFeed")?.Value
        ?? "https://product.example/updates/windows/feed.json");
    private const int MaximumDocumentBytes = 1024 * 1024;
    private static readonly HttpClient SharedHttp = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly HttpClient _http;
    private readonly Uri _feedUri;
    private readonly TimeProvider _time;

    public UpdateFeedClient() : this(DefaultFeedUri, SharedHttp, TimeProvider.System)
    {
    }

    public UpdateFeedClient(Uri feedUri, HttpClient http, TimeProvider time)
    {
        _feedUri = feedUri;
        _http = http;
        _time = time;
    }

    /// <summary>
    /// A feed that is not JSON, lacks a version, names another publisher or a manifest that is not
    /// an absolute http(s) address throws InvalidDataException.
    /// </summary>
    public async Task<UpdateCheckResult> CheckAsync(Version current, CancellationToken token, string publisher)
    {
        var bytes = await ReadAsync(_feedUri, current, token).ConfigureAwait(false);
        FeedDocument? feed;
        try
        {
            feed = JsonSerializer.Deserialize<FeedDocument>(bytes, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        }
        catch (JsonException error)
        {
            throw new InvalidDataException("The update feed is not valid JSON.", error);
        }
        if (feed is null || !Version.TryParse(feed.Version, out var latest))
            throw new InvalidDataException("The update feed names no version.");
        if (!string.Equals(feed.Publisher, publisher, StringComparison.Ordinal))
            throw new InvalidDataException("The update feed belongs to another publisher.");
        Uri? manifest = null;
        if (feed.Manifest is not null && (!Uri.TryCreate(feed.Manifest, UriKind.Absolute, out manifest)
            || manifest.Scheme is not ("https" or "http")))
            throw new InvalidDataException("The update feed names an invalid manifest address.");
        return new(publisher, latest, manifest, feed.ManualHandoff ?? false, _time.GetUtcNow());
    }

    /// <summary>
    /// Reads the feed again and, when it still offers this version at this manifest, downloads the
    /// manifest to a temporary file. A manifest that names another version or publisher throws
    /// UpdateDescriptorChangedException.
    /// </summary>
    public async Task<PreparedUpdate> PrepareInstallAsync(
        Version current, Version version, Uri packageUri, string publisher, CancellationToken token)
    {
        var result = await CheckAsync(current, token, publisher).ConfigureAwait(false);
        if (result.LatestVersion != version || result.PackageUri != packageUri
            || !result.SupportsManualHandoff || version <= current)
            return new(result, null);
        var bytes = await ReadAsync(packageUri, current, token).ConfigureAwait(false);
        XElement? package;
        try
        {
            using var stream = new MemoryStream(bytes);
            var root = XDocument.Load(stream).Root;
            package = root?.Name.LocalName == "AppInstaller"
                ? root.Elements().FirstOrDefault(e => e.Name.LocalName is "MainPackage" or "MainBundle")
                : null;
        }
        catch (System.Xml.XmlException error)
        {
            throw new InvalidDataException("The update manifest is not valid XML.", error);
        }
        if (package is null) throw new InvalidDataException("The update manifest names no package.");
        if ((string?)package.Attribute("Publisher") != publisher
            || !Version.TryParse((string?)package.Attribute("Version"), out var packaged) || packaged != version)
            throw new UpdateDescriptorChangedException("The update manifest no longer matches the offered update.");
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ValteVik", "Update"));
        var path = Path.Combine(folder.FullName, $"ValteVik-{version}.appinstaller");
        await File.WriteAllBytesAsync(path, bytes, token).ConfigureAwait(false);
        return new(result, path);
    }

    private async Task<byte[]> ReadAsync(Uri address, Version current, CancellationToken token)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, address);
        request.Headers.UserAgent.Add(new ProductInfoHeaderValue("ValteVik", current.ToString()));
        using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        if (response.Content.Headers.ContentLength > MaximumDocumentBytes)
            throw new InvalidDataException("The update document is too large.");
        await using var body = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
        using var copy = new MemoryStream();
        var buffer = new byte[81920];
        int read;
        while ((read = await body.ReadAsync(buffer, token).ConfigureAwait(false)) > 0)
        {
            if (copy.Length + read > MaximumDocumentBytes) throw new InvalidDataException("The update document is too large.");
            copy.Write(buffer, 0, read);
        }
        return copy.ToArray();
    }

    private sealed record FeedDocument(string? Version, string? Publisher, string? Manifest, bool? ManualHandoff);
}

/// <summary>
/// A fresh check result and, when the offer still holds, the downloaded App Installer manifest.
/// The file is removed on dispose unless it was handed off.
/// </summary>
public sealed class PreparedUpdate(UpdateCheckResult result, string? manifestPath) : IDisposable
{
    private bool _handedOff;
    public UpdateCheckResult Result { get; } = result;
    public bool CanOpen => manifestPath is not null;

    /// <summary>Hands the manifest to open; true when it was opened.</summary>
    public async Task<bool> OpenAsync(Func<string, CancellationToken, Task<bool>> open, CancellationToken token)
    {
        if (manifestPath is null) return false;
        token.ThrowIfCancellationRequested();
        _handedOff = await open(manifestPath, token).ConfigureAwait(false);
        return _handedOff;
    }

    public void Dispose()
    {
        if (_handedOff || manifestPath is null) return;
        try { File.Delete(manifestPath); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
    }
}
