using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Math.EC.Rfc8032;
using ValteVik.Windows.Licensing;

namespace ValteVik.Tests.Licensing;

public sealed class LicensingTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "vv-licensing-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// A fixed clock keeps check-in age and expiry reproducible.
    /// </summary>
    private readonly TestTime _time = new(new DateTimeOffset(2025, 6, 15, 12, 0, 0, TimeSpan.Zero));

    public void Dispose()
    {
        if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
    }

    [Fact]
    public void Verifier_rejects_unsigned_altered_and_keyless_licences()
    {
        var verifier = new LicenseVerifier(PublicKeyWithoutPrivateKey());
        string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(
            """{"v":1,"id":"L1","tier":"pro","seats":1,"issuedAt":"2025-01-01","updatesUntil":"2026-01-01","orderId":"O1","licensedTo":"A","email":"a@b.co"}"""));
        string unsigned = $$"""{"payload":"{{payload}}"}""";
        // 64 zero bytes has the length of an Ed25519 signature, so it fails as a signature rather
        // than as malformed input.
        string altered = $$"""{"payload":"{{payload}}","signature":"{{Convert.ToBase64String(new byte[64])}}"}""";

        Assert.Equal(LicenseValidationError.Malformed, verifier.Verify(unsigned).Error);
        Assert.Equal(LicenseValidationError.InvalidSignature, verifier.Verify(altered).Error);
        // The same document, Base64-encoded as a whole, is read too and still fails on the
        // signature.
        Assert.Equal(LicenseValidationError.InvalidSignature, verifier.Verify(Convert.ToBase64String(Encoding.UTF8.GetBytes(altered))).Error);
        Assert.Equal(LicenseValidationError.VerifierUnavailable, new LicenseVerifier("").Verify(altered).Error);
    }

    [Fact]
    public void Trial_expires_only_after_its_last_day()
    {
        var lastDay = new DateOnly(2025, 6, 15);
        // The last argument is the trial's last day.
        var trial = new VerifiedLicense("L1", LicenseTier.Pro, 1, "A", "a@b.co", lastDay);

        Assert.False(trial.IsExpired(lastDay));
        // On its last day no days remain, yet the trial has not expired.
        Assert.Equal(0, trial.DaysRemaining(lastDay));
        Assert.True(trial.IsExpired(lastDay.AddDays(1)));
        // A null end date never expires, not even at DateOnly.MaxValue.
        Assert.False(new VerifiedLicense("L2", LicenseTier.Team, 5, "A", "a@b.co", null).IsExpired(DateOnly.MaxValue));
    }

    [Fact]
    public async Task Activation_refused_or_unreachable_leaves_the_device_unlicensed()
    {
        var service = new RefusingService();
        var store = new ActivationStateStore(Path.Combine(_folder, "activation.json"));
        using var manager = Manager(store, service.Address);

        LicenseActionError? refused = await manager.ActivateAsync("a@b.co", "SERIAL-1");
        // Closing the listener makes the second activation find nothing on the port.
        service.Dispose();
        LicenseActionError? offline = await manager.ActivateAsync("a@b.co", "SERIAL-1");

        // Only the first attempt reaches the service.
        Assert.Equal(1, service.Requests);
        Assert.Equal(ActivationFailure.Rejected, refused?.Activation?.Reason);
        Assert.Equal(ActivationFailure.Unreachable, offline?.Activation?.Reason);
        Assert.Null(manager.Current.ActiveLicense);
        Assert.Null(manager.Current.PendingLicense);
        // Neither failure leaves an activation state behind.
        Assert.Null(store.Load());
    }

    [Fact]
    public async Task Unreadable_state_blocks_activation_before_the_service_is_asked()
    {
        using var service = new RefusingService();
        Directory.CreateDirectory(_folder);
        // "{" is truncated JSON, so the state file cannot be parsed.
        File.WriteAllText(Path.Combine(_folder, "activation.json"), "{");
        using var manager = Manager(new ActivationStateStore(Path.Combine(_folder, "activation.json")), service.Address);

        LicenseActionError? error = await manager.ActivateAsync("a@b.co", "SERIAL-1");

        Assert.Equal(LocalLicenseError.StorageUnavailable, error?.Local);
        Assert.True(manager.Current.StorageUnavailable);
        // The unreadable store stops activation before any network call.
        Assert.Equal(0, service.Requests);
    }

    [Fact]
    public void State_store_round_trips_and_removes()
    {
        var store = new ActivationStateStore(Path.Combine(_folder, "activation.json"));
        var state = new ActivationState
        {
            EncodedLicense = "licence", Fingerprint = "device-a", Used = 2, LastCheckedAt = _time.GetUtcNow(),
            PreviousDeviceReleases = [new("old-licence", "device-a")]
        };

        store.Save(state);
        ActivationState loaded = store.Load()!;
        // PreviousDeviceReleases is compared on its own, because record equality compares that
        // collection by reference. Assert.Equal compares it element by element.
        Assert.Equal(state with { PreviousDeviceReleases = null }, loaded with { PreviousDeviceReleases = null });
        Assert.Equal(state.PreviousDeviceReleases, loaded.PreviousDeviceReleases);
        store.Remove();
        Assert.Null(store.Load());
    }

    [Fact]
    public async Task Check_in_due_for_a_stored_licence_that_does_not_verify_sends_nothing_and_grants_nothing()
    {
        using var service = new RefusingService();
        var store = new ActivationStateStore(Path.Combine(_folder, "activation.json"));
        // Last checked two days before the fixed clock, so a check-in is due. The signature cannot
        // verify, so nothing may be sent.
        store.Save(new ActivationState
        {
            EncodedLicense = """{"payload":"e30=","signature":"AAAA"}""", Fingerprint = "device-a", Used = 1,
            LastCheckedAt = _time.GetUtcNow().AddDays(-2)
        });
        using var manager = Manager(store, service.Address);

        Assert.Null(await manager.CheckInIfDueAsync());
        Assert.Equal(0, service.Requests);
        Assert.Null(manager.Current.ActiveLicense);
        Assert.Equal(LicenseValidationError.InvalidSignature, manager.Current.ValidationError);
    }

    /// <summary>
    /// The fingerprint function always returns "device-a", matching the stored states.
    /// </summary>
    private LicenseManager Manager(ActivationStateStore store, Uri service) => new(
        new LicenseVerifier(PublicKeyWithoutPrivateKey()), store, new ActivationClient(service),
        _ => "device-a", () => "test-device", _time);

    /// <summary>A valid curve point found by hashing, so no private key for it exists anywhere.</summary>
    private static string PublicKeyWithoutPrivateKey()
    {
        // Loops until a hash is a valid point. The seeds are fixed, so every run finds the same
        // key.
        for (int i = 0; ; i++)
        {
            byte[] candidate = SHA256.HashData(Encoding.UTF8.GetBytes("valtevik-test-point-" + i));
            if (Ed25519.ValidatePublicKeyFull(candidate, 0)) return Convert.ToBase64String(candidate);
        }
    }

    private sealed class TestTime(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;
    }

    /// <summary>Activation service stand-in on 127.0.0.1 that refuses every request.</summary>
    private sealed class RefusingService : IDisposable
    {
        private readonly HttpListener _listener = new();
        private int _requests;

        public RefusingService()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = new($"http://127.0.0.1:{port}/activation/");
            // The prefix ends in "/" as HttpListener requires; requests to /activation/ and below
            // reach it.
            _listener.Prefixes.Add(Address.ToString());
            _listener.Start();
            // Serves until Dispose closes the listener and GetContextAsync throws.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    // Interlocked because the count is written on the listener task and read from
                    // the test thread.
                    Interlocked.Increment(ref _requests);
                    // The 403 is expected to surface as ActivationFailure.Rejected.
                    context.Response.StatusCode = 403;
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync("""{"error":"rejected"}"""u8.ToArray());
                    context.Response.Close();
                }
            });
        }

        public Uri Address { get; }
        public int Requests => Volatile.Read(ref _requests);
        public void Dispose() => _listener.Close();
    }
}
