namespace ValteVik.Windows.Licensing;

/// <summary>
/// What this device stores about its activation. The licence in it is verified again on every
/// load, so the file grants nothing by itself.
/// </summary>
public sealed record ActivationState
{
    public required string EncodedLicense { get; init; }
    /// <summary>The device fingerprint the seat was claimed with; null while not on this device.</summary>
    public string? Fingerprint { get; init; }
    /// <summary>The fingerprint of a seat whose release was started but not confirmed.</summary>
    public string? PendingReleaseFingerprint { get; init; }
    public int Used { get; init; }
    public DateTimeOffset? LastCheckedAt { get; init; }
    public IReadOnlyList<PreviousDeviceRelease>? PreviousDeviceReleases { get; init; }
}

/// <summary>A seat of an earlier licence that this device still has to release.</summary>
public sealed record PreviousDeviceRelease(string EncodedLicense, string Fingerprint);

public sealed record LicenseStatus(
    VerifiedLicense? ActiveLicense,
    VerifiedLicense? PendingLicense,
    VerifiedLicense? ExpiredTrial,
    int UsedSeats,
    LicenseValidationError? ValidationError,
    bool StorageUnavailable)
{
    public int? TrialDaysRemaining { get; init; }
    public bool CanFinishDeviceRelease { get; init; }
    public bool CanFinishPreviousDeviceRelease { get; set; }
}

/// <summary>At most one of the three is expected to be set.</summary>
public sealed record LicenseActionError(
    ActivationRejection? Activation,
    LicenseValidationError? Validation,
    LocalLicenseError? Local);
