using System.Net;
using System.Text;
using ValteVik.Tests.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Update;

namespace ValteVik.Tests.App;

/// <summary>The licence centre's key form and removal, and the update check at the feed the build names.</summary>
public sealed class LicenceCentreAndUpdateFeedTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    /// <summary>The manager as the app builds it: the shipped (empty) public key, a refusing service on 127.0.0.1.</summary>
    private LicenseManager Manager(LocalServer service, string store) => new(
        new LicenseVerifier(ProductLicense.PublicKey), new ActivationStateStore(store),
        new ActivationClient(new Uri($"http://127.0.0.1:{service.Port}/activation/")),
        _ => "device-a", () => "test-device", TimeProvider.System);

    [Fact]
    public async Task UnlicensedUser_IsOfferedTheKeyForm_AndTheKeyIsRefused()
    {
        using var service = new LocalServer(_ => new(403, new { error = "rejected" }));
        using var manager = Manager(service, Path.Combine(_folder, "activation.json"));
        await manager.InitializeAsync();
        Assert.True(manager.Current.LocalCommerceAvailable);
        Assert.Equal(LicenseState.Unlicensed, manager.Current.State);

        var error = await manager.ActivateAsync("a@b.co", "ANY-KEY-1234");

        Assert.Equal(LicenseValidationError.VerifierUnavailable, error?.Validation);
        Assert.False(manager.Current.IsAllowed);
        Assert.Equal(LicenseState.Unlicensed, manager.Current.State);
        Assert.False(File.Exists(Path.Combine(_folder, "activation.json")));
    }

    [Fact]
    public async Task Removing_with_no_licensing_folder_is_not_a_storage_failure()
    {
        using var service = new LocalServer(_ => new(403, new { error = "rejected" }));
        using var manager = Manager(service, Path.Combine(_folder, "Licensing", "activation.json"));

        Assert.Null(await manager.RemoveAsync());
        Assert.NotEqual(LicenseState.IoFailure, manager.Current.State);
        Assert.Empty(service.Requests);
    }

    [Fact]
    public async Task UpdateCheck_reads_the_feed_named_in_the_build_metadata()
    {
        // The test project names http://127.0.0.1:47319/updates/feed.json as "ValteVikUpdateFeed".
        using var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:47319/updates/");
        listener.Start();
        var serving = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var feed = context.Request.Url!.AbsolutePath == "/updates/feed.json"
                ? """{"version":"3.1.0.0","publisher":"CN=ValteVik Test","manualHandoff":true}""" : null;
            context.Response.StatusCode = feed is null ? 404 : 200;
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(feed ?? ""));
            context.Response.Close();
        });

        var result = await new UpdateFeedClient().CheckAsync(new(1, 0, 0, 0), default, "CN=ValteVik Test");
        await serving;

        Assert.Equal(new Version(3, 1, 0, 0), result.LatestVersion);
    }

    public void Dispose() => Directory.Delete(_folder, true);
}
