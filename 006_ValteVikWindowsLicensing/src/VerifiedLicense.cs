/*
 * Result types for LicenseVerifier.Verify: a LicenseVerification holds a VerifiedLicense or an
 * error, and the shown verifier sets exactly one of them.
 */
namespace ValteVik.Windows.Licensing;

public enum LicenseTier
{
    Pro,
    Team
}

public enum LicenseValidationError
{
    VerifierUnavailable,
    Malformed,
    InvalidSignature,
    UnsupportedVersion,
    InvalidFields,
    EmailMismatch,
    Revoked
}

/// <summary>
/// An Ed25519-verified License Object, parsed from the signed payload.
/// </summary>
public sealed class VerifiedLicense
{
    /// <summary>
    /// Internal, so only this assembly creates licenses.
    /// </summary>
    internal VerifiedLicense(string id, LicenseTier tier, int seats, string licensedTo, string email, DateOnly? expiresAt)
    {
        Id = id;
        Tier = tier;
        Seats = seats;
        LicensedTo = licensedTo;
        Email = email;
        ExpiresAt = expiresAt;
    }

    public string Id { get; }
    public LicenseTier Tier { get; }
    public int Seats { get; }
    public string LicensedTo { get; }
    public string Email { get; }
    public DateOnly? ExpiresAt { get; }

    /// <summary>
    /// A license counts as a trial exactly when it has an expiry date.
    /// </summary>
    public bool IsTrial => ExpiresAt is not null;

    /// <param name="localDate">Caller-provided calendar date (testable without the system clock).</param>
    public int? DaysRemaining(DateOnly localDate) =>
        ExpiresAt is { } expires ? expires.DayNumber - localDate.DayNumber : null;

    /// <summary>
    /// On the expiry day the remaining days are 0, so the license is not expired; the day after
    /// gives -1. A license with no expiry is never expired.
    /// </summary>
    public bool IsExpired(DateOnly localDate) => DaysRemaining(localDate) is < 0;
}

public sealed record LicenseVerification(
    VerifiedLicense? License,
    LicenseValidationError? Error);
