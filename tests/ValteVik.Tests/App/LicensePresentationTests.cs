using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Math.EC.Rfc8032;
using ValteVik.Windows.Licensing;

namespace ValteVik.Tests.App;

public sealed class LicensePresentationTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    private LicenseManager Manager() => new(
        new LicenseVerifier(PublicKeyWithoutPrivateKey()), new ActivationStateStore(Path.Combine(_folder, "activation.json")),
        new ActivationClient(new Uri("http://127.0.0.1:1/activation/")), _ => "device-a", () => "test-device", TimeProvider.System);

    [Fact]
    public async Task UnlicensedUser_IsShownUnlicensedWithNothingAllowed()
    {
        using var manager = Manager();
        await manager.InitializeAsync();
        var status = manager.Current;
        Assert.Equal(LicenseState.Unlicensed, status.State);
        Assert.False(status.IsAllowed);
        Assert.False(status.RequiresActivation);
        Assert.False(manager.HadPreviousActivationOnDevice);
        Assert.Equal(ValteVik.Windows.Export.ExportEntitlement.Trial, manager.DurableEntitlement);
    }

    [Fact]
    public async Task UnreadableActivation_IsShownAsStorageFailure()
    {
        // Unparseable stored activation counts as a storage failure, not as unlicensed.
        File.WriteAllText(Path.Combine(_folder, "activation.json"), "{damaged");
        using var manager = Manager();
        await manager.InitializeAsync();
        Assert.Equal(LicenseState.IoFailure, manager.Current.State);
        Assert.False(manager.Current.IsAllowed);
    }

    /// <summary>
    /// Hashes a fixed string with a rising counter until the 32 bytes form a valid Ed25519 point.
    /// The key is the same on every run, and no private key is known for it, so no signed key can
    /// pass.
    /// </summary>
    private static string PublicKeyWithoutPrivateKey()
    {
        for (int i = 0; ; i++)
        {
            byte[] candidate = SHA256.HashData(Encoding.UTF8.GetBytes("valtevik-test-point-" + i));
            if (Ed25519.ValidatePublicKeyFull(candidate, 0)) return Convert.ToBase64String(candidate);
        }
    }

    public void Dispose() => Directory.Delete(_folder, true);
}
