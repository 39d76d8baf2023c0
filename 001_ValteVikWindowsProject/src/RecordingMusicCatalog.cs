/*
 * Looks up a catalog id in a fixed list of music tracks and streams that track's audio into a
 * stream the caller supplies. CopyAsync resolves the download address, GetResponseAsync fetches it
 * and follows only same-host HTTPS redirects, and the copy loop caps the size and compares the
 * byte count with Content-Length. A chain of cancellation sources governs every request and read:
 * the caller's token, then a 15-minute total limit, then a 30-second idle limit. Timeouts surface
 * as TimeoutException rather than cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ValteVik.Windows.Project;

public sealed record RecordingMusicCatalogTrack(
    string Id,
    string Title,
    string Artist,
    Uri Source,
    Uri Download,
    string License,
    Uri LicenseUrl)
{
    /// <summary>
    /// Builds a multi-line attribution: title, artist and license on the first line, then the
    /// source page and license addresses, then a fixed note.
    /// </summary>
    public string Credit => $"{Title} — {Artist} · {License}\n{Source.AbsoluteUri}\n{LicenseUrl.AbsoluteUri}\nTrimmed and mixed with the video.";
}

// All are individually public direct MP3 downloads on CC0/CC BY sources.
public static class RecordingMusicCatalog
{
    /// <summary>
    /// Exact, case-sensitive match on Id. An unknown id yields null, and if ids repeat, the
    /// earliest entry in Tracks wins.
    /// </summary>
    public static RecordingMusicCatalogTrack? Find(string id) =>
        Tracks.FirstOrDefault(track => track.Id == id);

    /// <summary>
    /// Builds a CC BY 4.0 entry whose page address carries the id as a query value and whose file
    /// name is the escaped title, so "Local Forecast - Elevator" becomes
    /// Local%20Forecast%20-%20Elevator.mp3.
    /// </summary>
    private static RecordingMusicCatalogTrack Incompetech(string id, string title) =>
        new(id, title, "Kevin MacLeod", new Uri($"https://incompetech.com/music/royalty-free/index.html?isrc={id}"),
            new Uri($"https://incompetech.com/music/royalty-free/mp3-royaltyfree/{Uri.EscapeDataString(title)}.mp3"),
            "CC BY 4.0", new Uri("https://creativecommons.org/licenses/by/4.0/"));

    public static IReadOnlyList<RecordingMusicCatalogTrack> Tracks { get; } = Array.AsReadOnly([
        new(
            "oga-calm-loop",
            "Calm Loop",
            "loopmaker",
            new Uri("https://opengameart.org/content/calm-loop"),
            new Uri("https://opengameart.org/sites/default/files/Relaxing_0.mp3"),
            "CC0 1.0",
            new Uri("https://creativecommons.org/publicdomain/zero/1.0/")),
        Incompetech("USUAN1100843", "Wallpaper"),
        Incompetech("USUAN1400037", "Carefree"),
        Incompetech("USUAN1300012", "Local Forecast - Elevator"),
    ]);
}

public static class RecordingMusicDownload
{
    private const long MaximumMusicSize = 150_000_000;

    /// <summary>
    /// Automatic redirects are off so that GetResponseAsync can vet each hop itself. This one
    /// shared instance serves every call of the short overload.
    /// </summary>
    private static readonly HttpMessageInvoker CatalogTransport = new(new HttpClientHandler
    {
        AllowAutoRedirect = false,
        UseCookies = false
    });

    /// <summary>
    /// CancelAfter reschedules the idle source before each request and each read, so this limit
    /// bounds each wait rather than the whole download.
    /// </summary>
    private static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);

    public static Task CopyAsync(string catalogId, Stream destination, CancellationToken cancellationToken) =>
        CopyAsync(catalogId, destination, CatalogTransport, cancellationToken);

    public static async Task CopyAsync(
        string catalogId,
        Stream destination,
        HttpMessageInvoker transport,
        CancellationToken cancellationToken)
    {
        // An unknown id fails here, before any network traffic.
        var source = RecordingMusicCatalog.Find(catalogId)?.Download ??
            throw new ArgumentException("Unknown catalog track.", nameof(catalogId));
        using var totalTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        totalTimeout.CancelAfter(TimeSpan.FromMinutes(15));
        using var idleTimeout = CancellationTokenSource.CreateLinkedTokenSource(totalTimeout.Token);
        var token = idleTimeout.Token;
        try
        {
            var response = await GetResponseAsync(source, transport, idleTimeout).ConfigureAwait(false);
            using var _ = response;
            var declaredLength = response.Content.Headers.ContentLength;
            // A missing Content-Length passes this check, and the loop and the final check then
            // bound the size.
            if (declaredLength is <= 0 or > MaximumMusicSize)
                throw new InvalidDataException("The downloaded audio exceeds the supported file size or is empty.");
            await using var content = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
            var buffer = new byte[64 * 1024];
            long total = 0;
            while (true)
            {
                idleTimeout.CancelAfter(IdleTimeout);
                var count = await content.ReadAsync(buffer.AsMemory(), token).ConfigureAwait(false);
                if (count == 0)
                    break;
                total += count;
                // Checked before writing, so destination never receives more than the cap. Bytes
                // already written stay there if any later check throws.
                if (total > MaximumMusicSize)
                    throw new InvalidDataException("The downloaded audio exceeds the supported file size.");
                await destination.WriteAsync(buffer.AsMemory(0, count), token).ConfigureAwait(false);
            }

            // Rejects a body whose length differs from the declared length, and an empty body when
            // no length was declared.
            if (total == 0 || declaredLength is not null && total != declaredLength.Value)
                throw new InvalidDataException("The downloaded audio is incomplete.");
        }
        catch (OperationCanceledException exception) when (!cancellationToken.IsCancellationRequested)
        {
            // The caller's token was not cancelled, so a timeout caused this. The idle source is
            // linked to the total one, so either limit is reported here as a timeout.
            if (idleTimeout.IsCancellationRequested)
                throw new TimeoutException("The music download timed out.", exception);
            throw new IOException("The music download connection was interrupted.", exception);
        }
    }

    private static async Task<HttpResponseMessage> GetResponseAsync(
        Uri source, HttpMessageInvoker transport, CancellationTokenSource idleTimeout)
    {
        var address = source;
        // Allows the first request plus four redirects. A fifth redirect ends the loop and is
        // reported as too many.
        for (var redirects = 0; redirects <= 4; redirects++)
        {
            idleTimeout.CancelAfter(IdleTimeout);
            using var request = new HttpRequestMessage(HttpMethod.Get, address)
            {
                Version = HttpVersion.Version20,
                VersionPolicy = HttpVersionPolicy.RequestVersionOrLower
            };
            var response = await transport.SendAsync(request, idleTimeout.Token).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.OK)
                return response;
            using (response)
            {
                // Follows only these five codes, and only when Location resolves against the
                // current address to HTTPS on the original source's host and port with no user
                // info.
                if (response.StatusCode is HttpStatusCode.Moved or HttpStatusCode.Redirect or HttpStatusCode.SeeOther or
                    HttpStatusCode.TemporaryRedirect or HttpStatusCode.PermanentRedirect &&
                    response.Headers.Location is { } location && Uri.TryCreate(address, location, out var next) &&
                    next.Scheme == Uri.UriSchemeHttps && next.Host == source.Host && next.Port == source.Port &&
                    next.UserInfo.Length == 0)
                {
                    address = next;
                    continue;
                }
                throw new HttpRequestException($"The online music provider returned HTTP {(int)response.StatusCode}.");
            }
        }
        throw new HttpRequestException("The online music provider redirected the download too many times.");
    }
}
