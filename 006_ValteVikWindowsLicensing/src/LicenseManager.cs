/*
 * Keeps this machine's license activation in step with local storage and the activation service.
 * Every public operation except a fast, already-loaded InitializeAsync runs through RunAsync.
 * RunAsync holds a one-slot semaphore and, until loading succeeds, loads the stored state first.
 * The state lives in one immutable Entry that is swapped whole by Publish, and Publish raises
 * StatusChanged when the entry differs. Save writes the entry to the store before publishing it.
 * Seat claims and releases go through the activation client, and seats that could not be released
 * for earlier devices stay queued in the state so later calls can retry them.
 */
using System.Security.Cryptography;
using System.Runtime.Versioning;
using System.Text.Json;

namespace ValteVik.Windows.Licensing;

public sealed class LicenseManager : IDisposable
{
    private readonly LicenseVerifier _verifier;
    private readonly ActivationStateStore _store;
    private readonly ActivationClient _client;
    private readonly Func<string, string> _getFingerprint;
    private readonly Func<string> _getDeviceName;
    private readonly TimeProvider _time;
    /// <summary>
    /// One-slot gate so that loads, saves and service calls from different operations never
    /// interleave; RunAsync takes and releases it.
    /// </summary>
    private readonly SemaphoreSlim _operation = new(1);
    /// <summary>
    /// True only after a load finished without a storage failure, or after RemoveAsync cleared
    /// storage; while false, every RunAsync tries loading again and ActivateAsync refuses.
    /// </summary>
    private bool _loaded;
    /// <summary>Longest serial accepted, in characters and in UTF-8 bytes.</summary>
    public const int KeyCharacterLimit = 65536;

    public event EventHandler? StatusChanged;

    /// <summary>
    /// Wires the Windows fingerprint, machine name and system clock into the internal constructor,
    /// which takes each dependency as a parameter.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public LicenseManager() : this(
        new LicenseVerifier(ProductLicense.PublicKey), new ActivationStateStore(), new(),
        WindowsDeviceIdentity.GetFingerprint, () => Environment.MachineName, TimeProvider.System)
    {
    }

    internal LicenseManager(
        LicenseVerifier verifier, ActivationStateStore store, ActivationClient client,
        Func<string, string> getFingerprint, Func<string> getDeviceName, TimeProvider time)
    {
        _verifier = verifier;
        _store = store;
        _client = client;
        _getFingerprint = getFingerprint;
        _getDeviceName = getDeviceName;
        _time = time;
    }

    /// <summary>
    /// Replaced whole and never changed in place; written only through Publish with
    /// Interlocked.Exchange, and read with Volatile.Read by Current.
    /// </summary>
    private Entry _current = new(null, null, false, null, false, false);
    private sealed record Entry(
        ActivationState? State = null,
        VerifiedLicense? License = null,
        bool OnDevice = false,
        LicenseValidationError? ValidationError = null,
        bool StorageUnavailable = false,
        bool CanFinishDeviceRelease = false)
    {
        /// <summary>
        /// The fingerprint whose seat a release should give back: the active one when the license
        /// is on this device, otherwise the pending-release fingerprint, but only when Load matched
        /// it to this machine.
        /// </summary>
        public string? DeviceReleaseFingerprint => OnDevice ? State?.Fingerprint :
            CanFinishDeviceRelease ? State?.PendingReleaseFingerprint : null;
    }
    public LicenseStatus Current
    {
        get
        {
            Entry current = Volatile.Read(ref _current);
            // With no license, days is null and null < 0 is false, so no license counts as not
            // expired; DaysRemaining of -1 makes it expired.
            int? days = current.License?.DaysRemaining(Today);
            bool expired = days < 0;
            // Exactly one of the three slots receives the license: on this device, present but not
            // active here, or expired. The used count is reported only for the first case.
            VerifiedLicense? onDisk = !expired && current.OnDevice ? current.License : null;
            VerifiedLicense? local = !expired && !current.OnDevice ? current.License : null;
            VerifiedLicense? expiredLicense = expired ? current.License : null;
            int used = !expired && current.OnDevice ? current.State?.Used ?? 0 : 0;
            LicenseStatus status = new(onDisk, local, expiredLicense, used,
                current.ValidationError, current.StorageUnavailable)
            {
                TrialDaysRemaining = expired || !current.OnDevice ? null : days,
                CanFinishDeviceRelease = current.CanFinishDeviceRelease
            };
            // Read from the stored state whatever the expiry, so queued releases stay visible even
            // for an expired license.
            status.CanFinishPreviousDeviceRelease = current.State?.PreviousDeviceReleases is { Count: > 0 };
            return status;
        }
    }

    public Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // A cancelled token skips the fast path so RunAsync throws; the action does nothing
        // because RunAsync's load is the work.
        return Volatile.Read(ref _loaded)
            && !cancellationToken.IsCancellationRequested
                ? Task.CompletedTask
                : RunAsync(() => Task.FromResult<LicenseActionError?>(null), cancellationToken);
    }

    public Task<LicenseActionError?> ActivateAsync(
        string email, string serial, CancellationToken cancellationToken = default)
    {
        return RunAsync(() =>
        {
            // RunAsync has just tried loading, so still not loaded means storage failed and a new
            // activation could not be persisted.
            if (!_loaded)
            {
                return Task.FromResult<LicenseActionError?>(new(null, null, LocalLicenseError.StorageUnavailable));
            }
            string encodedSerial = serial.Trim();
            // The character check runs before the byte count. A 30,000-character serial of 3-byte
            // characters passes it but is 90,000 UTF-8 bytes, so it is rejected.
            if (encodedSerial.Length is 0 or > KeyCharacterLimit
                || System.Text.Encoding.UTF8.GetByteCount(encodedSerial) > KeyCharacterLimit)
            {
                return Task.FromResult<LicenseActionError?>(ServiceError(ActivationFailure.InvalidSerial));
            }
            // A blank email is answered locally as a mismatch and never sent to the service.
            if (string.IsNullOrWhiteSpace(email))
                return Task.FromResult<LicenseActionError?>(ServiceError(ActivationFailure.EmailMismatch));
            return ClaimAsync(encodedSerial, email.Trim(), null, cancellationToken);
        }, cancellationToken);
    }

    public Task<LicenseActionError?> RetryActivationAsync(CancellationToken cancellationToken = default)
    {
        return RunAsync(() =>
        {
            // A retry needs a stored state and a verified license. It re-sends the stored encoded
            // license without an email, and passes the license id so a grant for any other license
            // is refused.
            if (_current is not { State: { } state, License: { } license })
            {
                return Task.FromResult<LicenseActionError?>(new(null, null, LocalLicenseError.NoLicense));
            }
            if (license.IsExpired(Today)) return Task.FromResult<LicenseActionError?>(Expired(license));
            return ClaimAsync(state.EncodedLicense, null, license.Id, cancellationToken);
        }, cancellationToken);
    }
    public Task<LicenseActionError?> RetryPreviousDeviceReleaseAsync(CancellationToken cancellationToken = default)
    {
        return RunAsync(() => FinishPreviousDeviceReleasesAsync(cancellationToken), cancellationToken);
    }

    public Task<LicenseActionError?> CheckInIfDueAsync(CancellationToken cancellationToken = default)
    {
        return RunAsync(async () =>
        {
            Entry current = _current;
            // Nothing is due without a fingerprint and an unexpired license. A state whose
            // fingerprint did not match this machine is claimed again instead of being
            // heartbeated.
            if (current.State is not { Fingerprint: { } fingerprint } state
                || current.License is not { } license || license.IsExpired(Today)) return null;
            if (!current.OnDevice)
                return await ClaimAsync(state.EncodedLicense, null, license.Id, cancellationToken).ConfigureAwait(false);
            DateTimeOffset now = _time.GetUtcNow();
            // Relies on LastCheckedAt being set alongside Fingerprint, as ClaimAsync does.
            TimeSpan elapsed = now - state.LastCheckedAt!.Value;
            // Negative elapsed time, from a clock moved back, forces a heartbeat. A check 20 hours
            // ago is skipped, but one 25 hours ago is not.
            if (elapsed >= TimeSpan.Zero && elapsed < CheckInterval) return null;
            bool? valid = await _client.HeartbeatAsync(state.EncodedLicense, fingerprint, cancellationToken)
                .ConfigureAwait(false);
            // No answer leaves the state untouched, false marks the license inactive here, and
            // true only moves LastCheckedAt forward.
            if (valid is null) return null;
            if (valid is false) return PersistInactive();
            return Save(_current with { State = state with { LastCheckedAt = _time.GetUtcNow() } });
        }, cancellationToken);
    }
    public Task<LicenseActionError?> ReleaseAsync(CancellationToken cancellationToken = default)
    {
        return RunAsync(async () =>
        {
            Entry current = _current;
            // A release needs either the active fingerprint or a pending one that Load matched to
            // this machine.
            if (current.DeviceReleaseFingerprint is not { } fingerprint || current.State is not { } state)
                return new(null, null, LocalLicenseError.NoLicense);
            // The inactive state with the pending fingerprint is saved before contacting the
            // service, so an interrupted release can be finished after the next Load. If that save
            // fails, nothing is sent.
            if (current.OnDevice)
            {
                Entry inactive = Inactive(current) with { CanFinishDeviceRelease = true };
                ActivationState pending = inactive.State! with { PendingReleaseFingerprint = fingerprint };
                if (Save(inactive with { State = pending }) is { } pendingError) return pendingError;
            }
            ActivationFailure? failure = await ReleaseSeatAsync(
                state.EncodedLicense, fingerprint, cancellationToken).ConfigureAwait(false);
            if (failure is null) return CompleteDeviceRelease();
            // These failures mean the service holds no seat for this device, so the release
            // completes locally but the reason is still returned.
            if (failure is ActivationFailure.InvalidSerial or ActivationFailure.NotActivated)
                return CompleteDeviceRelease(failure);
            // When retrying a pending release, or when the fingerprint is rejected, the saved
            // pending state stays as it is so the release can be tried again.
            if (!current.OnDevice || failure == ActivationFailure.InvalidFingerprint)
                return ServiceError((ActivationFailure)failure);
            // For any other failure of an active device, the original active entry is restored; if
            // that restore cannot be saved, a storage error is returned instead.
            return Save(current) is null ? ServiceError(failure.Value) : new(null, null, LocalLicenseError.StorageUnavailable);
        }, cancellationToken);
    }
    /// <summary>
    /// Clears storage and memory first, then tries to give back seats using the snapshot taken
    /// beforehand. Only the first incomplete release is reported.
    /// </summary>
    public Task<LicenseActionError?> RemoveAsync(CancellationToken cancellationToken = default)
    {
        return RunAsync(async () =>
        {
            Entry current = _current;
            try
            {
                _store.Remove();
                Publish(new(null, null, false, null, false, false));
                Volatile.Write(ref _loaded, true);
            }
            catch (Exception error) when (IsStorageFailure(error))
            {
                Publish(_current with { StorageUnavailable = true });
                return new LicenseActionError(null, null, LocalLicenseError.StorageUnavailable);
            }
            // With nothing stored before the removal, there are no seats to release.
            if (current.State is null) return null;
            ActivationFailure? releaseFailure = null;
            if (current.DeviceReleaseFingerprint is { } device)
            {
                await ReleasePreviousDeviceAsync(current.State.EncodedLicense, device).ConfigureAwait(false);
            }
            if (current.State.PreviousDeviceReleases is { } previousDevices)
            {
                foreach (PreviousDeviceRelease release in previousDevices)
                    await ReleasePreviousDeviceAsync(release.EncodedLicense, release.Fingerprint).ConfigureAwait(false);
            }
            return releaseFailure is { } failure ? ServiceError(failure) : null;

            async Task ReleasePreviousDeviceAsync(string encodedLicense, string device)
            {
                ActivationFailure? failure = await ReleaseSeatAsync(
                    encodedLicense, device, cancellationToken).ConfigureAwait(false);
                if (!IsSeatReleaseComplete(failure)) releaseFailure ??= failure;
            }
        }, cancellationToken);
    }
    /// <summary>
    /// Claims a seat from the service, verifies the signed grant and saves it as active on this
    /// device. Any seat this call newly created is handed back when a later step fails.
    /// </summary>
    private async Task<LicenseActionError?> ClaimAsync(
        string serial, string? email, string? expectedLicenseId, CancellationToken cancellationToken)
    {
        if (!_verifier.IsAvailable)
            return new(null, LicenseValidationError.VerifierUnavailable, null);
        Entry previous = _current;
        // The stored fingerprint, or null when there is none, goes to the fingerprint function; a
        // null result means the device identity could not be read.
        string? fingerprint = _getFingerprint(previous.DeviceReleaseFingerprint
            ?? previous.State?.Fingerprint!);
        if (fingerprint is null) return new(null, null, LocalLicenseError.DeviceUnavailable);
        ActivationResult result = await _client.ActivateAsync(
            serial, email, fingerprint, _getDeviceName(), cancellationToken).ConfigureAwait(false);
        ActivationGrant? grant = result.Grant;
        // With no grant, the service's rejection is returned, or Unreachable when it gave none.
        if (grant is null) return new(result.Rejection ?? new(ActivationFailure.Unreachable), null, null);
        // The email is checked only on a first activation; retries and check-ins pass null.
        LicenseVerification verification = _verifier.Verify(grant.EncodedLicense, email);
        VerifiedLicense? license = verification.License;
        if (license is null) return new(null, verification.Error, null);
        if (license.Id != grant.LicenseId || expectedLicenseId is not null && license.Id != expectedLicenseId)
        {
            await DeactivateIfFreshAsync().ConfigureAwait(false);
            return new(null, null, LocalLicenseError.InconsistentGrant);
        }
        if (license.IsExpired(Today))
        {
            await DeactivateIfFreshAsync().ConfigureAwait(false);
            return Expired(license);
        }
        // Cancellation after a seat was granted hands the seat back before throwing, so it is not
        // left claimed with no local record.
        if (cancellationToken.IsCancellationRequested)
        {
            await DeactivateIfFreshAsync().ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
        }
        // Carries queued releases forward but drops any for the license just granted, since that
        // license is now active here.
        List<PreviousDeviceRelease> previousReleases = previous.State?.PreviousDeviceReleases?.Where(release =>
            _verifier.Verify(release.EncodedLicense).License?.Id != license.Id).ToList() ?? [];
        // Switching to a different license queues the old device seat for release.
        if (previous is { DeviceReleaseFingerprint: { } previousFingerprint, State: { } oldState, License: { } oldLicense }
            && oldLicense.Id != license.Id)
            previousReleases.Add(new(oldState.EncodedLicense, previousFingerprint));
        ActivationState state = new()
        {
            EncodedLicense = grant.EncodedLicense,
            Fingerprint = fingerprint,
            LastCheckedAt = _time.GetUtcNow(),
            Used = Math.Min(grant.Used, license.Seats),
            PreviousDeviceReleases = previousReleases.Count > 0 ? previousReleases.Distinct().ToArray() : null
        };
        // If the new state cannot be saved, a freshly created seat is handed back.
        if (Save(new(state, license, true, null, false, false)) is { } saveError)
        {
            await DeactivateIfFreshAsync().ConfigureAwait(false);
            return saveError;
        }
        // The activation stays saved even when queued releases fail; the failure is only reported.
        if (await FinishPreviousDeviceReleasesAsync(cancellationToken).ConfigureAwait(false) is not null)
        {
            return new(null, null, LocalLicenseError.PreviousSeatNotReleased);
        }
        return null;

        // Deactivates only when the service reports the seat as newly created (Reused false, not
        // null) and the previous entry was not already this license active on the same
        // fingerprint.
        async Task DeactivateIfFreshAsync()
        {
            if (grant.Reused is false && (!previous.OnDevice ||
                previous.License?.Id != license.Id || previous.State?.Fingerprint != fingerprint))
                await _client.DeactivateAsync(grant.EncodedLicense, fingerprint).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Tries every queued release, then saves only when at least one finished, keeping the failed
    /// ones queued. It reads _current afresh, so it sees anything ClaimAsync just saved.
    /// </summary>
    private async Task<LicenseActionError?> FinishPreviousDeviceReleasesAsync(
        CancellationToken cancellationToken)
    {
        Entry current = _current;
        if (current.State?.PreviousDeviceReleases is not { Count: > 0 } previousReleases)
            return null;
        List<PreviousDeviceRelease> failed = [];
        foreach (PreviousDeviceRelease release in previousReleases)
        {
            if (!IsSeatReleaseComplete(await ReleaseSeatAsync(release.EncodedLicense, release.Fingerprint, cancellationToken)
                    .ConfigureAwait(false)))
                failed.Add(release);
        }
        if (failed.Count < previousReleases.Count)
        {
            if (Save(current with
            {
                State = current.State with
                {
                    PreviousDeviceReleases = failed.Count > 0 ? failed.ToArray() : null
                }
            }) is { } saveError) return saveError;
        }
        return failed.Count > 0 ? new(null, null, LocalLicenseError.PreviousSeatNotReleased) : null;
    }

    /// <summary>
    /// When the service cannot be reached, the seat status is read. If it reports no usable seat
    /// because of InvalidSerial or NotActivated, the seat is treated as gone. Any other status
    /// keeps the Unreachable result.
    /// </summary>
    private async Task<ActivationFailure?> ReleaseSeatAsync(
        string encodedLicense,
        string fingerprint,
        CancellationToken cancellationToken)
    {
        ActivationFailure? failure = await _client.DeactivateAsync(
            encodedLicense, fingerprint, cancellationToken).ConfigureAwait(false);
        if (failure is not ActivationFailure.Unreachable) return failure;

        (bool available, ActivationFailure? current)? status = await _client.ReadSeatStatusAsync(
            encodedLicense, fingerprint, cancellationToken).ConfigureAwait(false);
        if (status is (false, { } seatFailure))
            return seatFailure is ActivationFailure.InvalidSerial or ActivationFailure.NotActivated
                ? null : seatFailure;
        return failure;
    }

    /// <summary>
    /// Outcomes meaning the service no longer holds the seat.
    /// </summary>
    private static bool IsSeatReleaseComplete(ActivationFailure? failure)
        => failure is null or ActivationFailure.InvalidSerial or ActivationFailure.NotActivated;

    /// <summary>
    /// Publishes the inactive entry before saving, so the status reflects the service's verdict
    /// even when the save fails. On that failure it deletes the stored file so the old active state
    /// is not loaded again, and ignores a failing delete.
    /// </summary>
    private LicenseActionError? PersistInactive()
    {
        Entry inactive = Inactive(_current);
        Publish(inactive);
        LicenseActionError? saveError = Save(inactive);
        if (saveError is null) return null;
        try
        {
            _store.Remove();
        }
        catch (Exception error) when (IsStorageFailure(error))
        {
        }
        return saveError;
    }
    /// <summary>
    /// The local release is published even if saving it fails; Save then flags storage as
    /// unavailable.
    /// </summary>
    private LicenseActionError? CompleteDeviceRelease(ActivationFailure? reason = null)
    {
        Entry inactive = Inactive(_current);
        Publish(inactive);
        Save(inactive);
        return reason is { } failure ? ServiceError(failure) : null;
    }

    /// <summary>
    /// Keeps only the encoded license and queued releases, dropping fingerprint, pending
    /// fingerprint, check time and used count. The verified license remains, so Current reports it
    /// as not active here. Requires a non-null State.
    /// </summary>
    private static Entry Inactive(Entry entry) => entry with
    {
        State = new()
        {
            EncodedLicense = entry.State!.EncodedLicense,
            PreviousDeviceReleases = entry.State.PreviousDeviceReleases
        },
        OnDevice = false,
        CanFinishDeviceRelease = false,
        StorageUnavailable = false
    };

    /// <summary>
    /// Writes first and publishes only after success. On failure the in-memory entry is kept,
    /// flagged as storage unavailable.
    /// </summary>
    private LicenseActionError? Save(Entry entry)
    {
        try
        {
            _store.Save(entry.State!);
            Publish(entry with { StorageUnavailable = false });
            return null;
        }
        catch (Exception error) when (IsStorageFailure(error))
        {
            Publish(_current with { StorageUnavailable = true });
            return new(null, null, LocalLicenseError.StorageUnavailable);
        }
    }
    /// <summary>
    /// Each call waits its turn, loads on first success off the calling thread, and checks
    /// cancellation after loading so a loaded state is kept even when the action is cancelled.
    /// </summary>
    private async Task<LicenseActionError?> RunAsync(
        Func<Task<LicenseActionError?>> action, CancellationToken cancellationToken)
    {
        await _operation.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (!_loaded)
            {
                Entry loaded = await Task.Run(Load, cancellationToken).ConfigureAwait(false);
                Publish(loaded);
                Volatile.Write(ref _loaded, !loaded.StorageUnavailable);
            }
            cancellationToken.ThrowIfCancellationRequested();
            return await action().ConfigureAwait(false);
        }
        finally
        {
            _operation.Release();
        }
    }
    /// <summary>
    /// A stored fingerprint counts as this machine when the fingerprint function returns it
    /// unchanged. Queued releases are kept only if their license verifies, differs from the current
    /// license and their fingerprint matches here. Repeated entries are dropped.
    /// </summary>
    private Entry Load()
    {
        try
        {
            ActivationState? loaded = _store.Load();
            if (loaded is null) return new(null, null, false, null, false, false);
            LicenseVerification verification = _verifier.Verify(loaded.EncodedLicense);
            bool onDevice = verification.License is not null
                && loaded.Fingerprint is { } fingerprint
                && fingerprint == _getFingerprint(fingerprint);
            bool pendingRelease = verification.License is not null
                && loaded.PendingReleaseFingerprint is { } pending
                && pending == _getFingerprint(pending);
            if (loaded.PreviousDeviceReleases is { Count: > 0 } previousReleases)
            {
                PreviousDeviceRelease[] filtered = previousReleases.Where(release =>
                    _verifier.Verify(release.EncodedLicense).License is { } candidate
                    && candidate.Id != verification.License?.Id
                    && release.Fingerprint == _getFingerprint(release.Fingerprint)).Distinct().ToArray();
                loaded = loaded with { PreviousDeviceReleases = filtered.Length > 0 ? filtered : null };
            }
            return new(loaded, verification.License, onDevice, verification.Error, false, pendingRelease);
        }
        catch (Exception error) when (IsStorageFailure(error))
        {
            // A storage failure yields an empty entry flagged unavailable, which leaves _loaded
            // false so the load is retried.
            return new(null, null, false, null, true, false);
        }
    }
    /// <summary>
    /// StatusChanged fires only when the new entry differs by record equality, on the calling
    /// thread and while the operation gate is held.
    /// </summary>
    private void Publish(Entry entry)
    {
        Entry previous = Interlocked.Exchange(ref _current, entry);
        if (previous != entry) StatusChanged?.Invoke(this, EventArgs.Empty);
    }
    /// <summary>
    /// Expiry is judged by the local calendar date, not UTC.
    /// </summary>
    private DateOnly Today => DateOnly.FromDateTime(_time.GetLocalNow().DateTime);
    private static readonly TimeSpan CheckInterval = TimeSpan.FromDays(1);
    private static LicenseActionError Expired(VerifiedLicense license)
        => new(new(ActivationFailure.Expired, license.ExpiresAt), null, null);
    private static LicenseActionError ServiceError(ActivationFailure failure) => new(new(failure), null, null);
    /// <summary>
    /// Only these exception types count as storage failures; any other exception propagates to the
    /// caller.
    /// </summary>
    private static bool IsStorageFailure(Exception error)
        => error is IOException or InvalidDataException or UnauthorizedAccessException
            or CryptographicException or JsonException;
    /// <summary>
    /// Disposes the client and the operation gate.
    /// </summary>
    public void Dispose()
    {
        _client.Dispose();
        _operation.Dispose();
    }
}
