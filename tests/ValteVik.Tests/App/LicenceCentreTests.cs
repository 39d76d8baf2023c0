using ValteVik.Tests.Integrations;
using ValteVik.Windows.Licensing;

namespace ValteVik.Tests.App;

/// <summary>The licence centre's key form and removal, through the manager as the app builds it.</summary>
public sealed class LicenceCentreTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    /// <summary>The manager as the app builds it: the shipped (empty) public key, a refusing service on 127.0.0.1.</summary>
    private LicenseManager Manager(LocalServer service, string store) => new(
        new LicenseVerifier(ProductLicense.PublicKey), new ActivationStateStore(store),
        new ActivationClient(new Uri($"http://127.0.0.1:{service.Port}/activation/")),
        _ => "device-a", () => "test-device", TimeProvider.System);

    [Fact]
    public async Task ShippedBuild_RefusesAKey_BeforeAskingTheService()
    {
        using var service = new LocalServer(_ => new(403, new { error = "rejected" }));
        using var manager = Manager(service, Path.Combine(_folder, "activation.json"));
        await manager.InitializeAsync();

        var error = await manager.ActivateAsync("a@b.co", "ANY-KEY-1234");

        Assert.Equal(LicenseValidationError.VerifierUnavailable, error?.Validation);
        // The key is refused locally, so the service never sees a request and no activation file
        // is written.
        Assert.Empty(service.Requests);
        Assert.Equal(LicenseState.Unlicensed, manager.Current.State);
        Assert.False(File.Exists(Path.Combine(_folder, "activation.json")));
    }

    [Fact]
    public async Task Removing_with_no_licensing_folder_is_not_a_storage_failure()
    {
        using var service = new LocalServer(_ => new(403, new { error = "rejected" }));
        // The Licensing folder is never created. Removal must treat the missing folder as nothing
        // to remove.
        using var manager = Manager(service, Path.Combine(_folder, "Licensing", "activation.json"));

        Assert.Null(await manager.RemoveAsync());
        Assert.NotEqual(LicenseState.IoFailure, manager.Current.State);
        Assert.Empty(service.Requests);
    }

    public void Dispose() => Directory.Delete(_folder, true);
}
