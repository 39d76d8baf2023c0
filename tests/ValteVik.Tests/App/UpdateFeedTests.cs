using System.Net;
using System.Net.Sockets;
using System.Text;
using ValteVik.Windows.Update;

namespace ValteVik.Tests.App;

public sealed class UpdateFeedTests : IDisposable
{
    private const string Publisher = "CN=ValteVik Test";
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, string> _documents = [];
    private readonly Uri _root;
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public UpdateFeedTests()
    {
        // Binding port 0 lets the system pick a free loopback port. The port is then released so
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _root = new($"http://127.0.0.1:{port}/updates/");
        _listener.Prefixes.Add(_root.ToString());
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                string? body;
                // Serve replaces documents from the test thread while this loop reads them.
                lock (_documents) _documents.TryGetValue(context.Request.Url!.AbsolutePath, out body);
                // A path with no document gets a 404 with an empty body.
                context.Response.StatusCode = body is null ? 404 : 200;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body ?? ""));
                context.Response.Close();
            }
        });
    }

    private Uri Manifest => new(_root, "ValteVik.appinstaller");

    private UpdateFeedClient Serve(string feed, string manifestVersion = "2.0.0.0")
    {
        lock (_documents)
        {
            _documents["/updates/feed.json"] = feed;
            // The version goes into both the AppInstaller and MainPackage elements. A test can
            // pass a manifestVersion that differs from the feed's.
            _documents["/updates/ValteVik.appinstaller"] =
                $"""<AppInstaller xmlns="http://schemas.microsoft.com/appx/appinstaller/2018" Version="{manifestVersion}" Uri="{Manifest}"><MainPackage Name="app.valtevik.windows" Publisher="{Publisher}" Version="{manifestVersion}" ProcessorArchitecture="x64" Uri="{_root}ValteVik.msix" /></AppInstaller>""";
        }
        return new(new(_root, "feed.json"), new HttpClient(), TimeProvider.System);
    }

    private string Feed(string version, bool handoff = true) =>
        $$"""{"version":"{{version}}","publisher":"{{Publisher}}","manifest":"{{Manifest}}"{{(handoff ? ",\"manualHandoff\":true" : "")}}}""";

    [Fact]
    public async Task NewerFeed_IsOffered_SavedAndItsManifestHandedOff()
    {
        var client = Serve(Feed("2.0.0.0"));
        var result = await client.CheckAsync(new(1, 0, 0, 0), default, Publisher);
        Assert.Equal(new Version(2, 0, 0, 0), result.LatestVersion);
        // The offered package is the .appinstaller manifest, not the .msix it points to.
        Assert.Equal(Manifest, result.PackageUri);
        Assert.True(result.SupportsManualHandoff);

        var store = new UpdateCheckStateStore(Path.Combine(_folder, "state.json"));
        await store.SaveAsync(result, default);
        var state = await store.LoadAsync(default);
        Assert.Equal((Publisher, "2.0.0.0", Manifest.AbsoluteUri), (state!.Publisher, state.LatestVersion, state.PackageUri));

        string? opened = null;
        using (var update = await client.PrepareInstallAsync(new(1, 0, 0, 0), result.LatestVersion, Manifest, Publisher, default))
        {
            Assert.True(update.CanOpen);
            // OpenAsync hands the callback a path to the fetched manifest. The callback reads it
            // before the update is disposed.
            Assert.True(await update.OpenAsync((path, _) => { opened = File.ReadAllText(path); return Task.FromResult(true); }, default));
        }
        Assert.Contains("MainPackage", opened);
    }

    [Fact]
    public async Task SameVersionOrLegacyFeed_OffersNoInstall()
    {
        var client = Serve(Feed("1.0.0.0"));
        var result = await client.CheckAsync(new(1, 0, 0, 0), default, Publisher);
        Assert.Equal(new Version(1, 0, 0, 0), result.LatestVersion);
        using (var update = await client.PrepareInstallAsync(new(1, 0, 0, 0), result.LatestVersion, Manifest, Publisher, default))
            Assert.False(update.CanOpen);

        client = Serve(Feed("2.0.0.0", handoff: false));
        // Without manualHandoff, even a newer version cannot be opened.
        Assert.False((await client.CheckAsync(new(1, 0, 0, 0), default, Publisher)).SupportsManualHandoff);
        using (var update = await client.PrepareInstallAsync(new(1, 0, 0, 0), new(2, 0, 0, 0), Manifest, Publisher, default))
            Assert.False(update.CanOpen);
    }

    [Fact]
    public async Task MalformedForeignOrChangedFeed_IsRefused()
    {
        await Assert.ThrowsAsync<InvalidDataException>(() => Serve("{not json").CheckAsync(new(1, 0), default, Publisher));
        // A feed lacking version and manifest is refused as malformed.
        await Assert.ThrowsAsync<InvalidDataException>(() => Serve("""{"publisher":"x"}""").CheckAsync(new(1, 0), default, Publisher));
        // The feed is signed by a publisher other than the one expected.
        await Assert.ThrowsAsync<InvalidDataException>(() => Serve(Feed("2.0.0.0")).CheckAsync(new(1, 0), default, "CN=Other"));
        await Assert.ThrowsAsync<UpdateDescriptorChangedException>(() => Serve(Feed("2.0.0.0"), manifestVersion: "2.1.0.0")
            .PrepareInstallAsync(new(1, 0, 0, 0), new(2, 0, 0, 0), Manifest, Publisher, default));
        var path = Path.Combine(_folder, "damaged.json");
        // "x" is not a version, so the saved check state is refused.
        File.WriteAllText(path, """{"publisher":"p","latestVersion":"x","lastCheckedAt":"2025-01-01T00:00:00Z"}""");
        await Assert.ThrowsAsync<InvalidDataException>(() => new UpdateCheckStateStore(path).LoadAsync(default));
    }

    [Fact]
    public void Policy_WaitsOutTheIntervalAndRechecksAfterAClockSetBack()
    {
        var now = DateTimeOffset.UtcNow;
        UpdateCheckState Checked(TimeSpan ago) => new(Publisher, "1.0.0.0", null, true, now - ago);
        // Checked an hour ago, so the wait is the interval minus one hour.
        Assert.Equal(UpdateCheckPolicy.DefaultInterval - TimeSpan.FromHours(1),
            UpdateCheckPolicy.DelayUntilDue(Checked(TimeSpan.FromHours(1)), now));
        Assert.Equal(TimeSpan.Zero, UpdateCheckPolicy.DelayUntilDue(Checked(UpdateCheckPolicy.DefaultInterval), now));
        // A check dated two hours ahead means the clock was set back. It counts as due now,
        // instead of waiting over two hours longer.
        Assert.Equal(TimeSpan.Zero, UpdateCheckPolicy.DelayUntilDue(Checked(TimeSpan.FromHours(-2)), now));
    }

    public void Dispose()
    {
        _listener.Close();
        Directory.Delete(_folder, true);
    }
}
