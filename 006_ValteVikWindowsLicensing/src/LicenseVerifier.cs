/*
 * Verifies an offline license string, given either as raw JSON or as base64 of a JSON envelope
 * that holds a base64 payload and a base64 signature. Ed25519 is checked against the exact decoded
 * payload bytes, and the payload is deserialized only after that check passes. The constructor
 * keeps the public key only if it decodes to exactly the key size and passes full point
 * validation; otherwise every Verify call returns VerifierUnavailable. CheckPayload then checks
 * the version, tier, required fields and dates, an optional email match and revocation, and
 * returns either a VerifiedLicense or one error.
 */
using System.Globalization;
using System.Text.Json;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math.EC.Rfc8032;

namespace ValteVik.Windows.Licensing;

/// <summary>
/// Offline license verification: canonical JSON payload + Ed25519 over the exact payload bytes.
/// </summary>
public sealed class LicenseVerifier
{
    /// <summary>
    /// Largest encoded license accepted. Bounds the work done on unauthenticated input before the
    /// Ed25519 check would have rejected it anyway.
    /// </summary>
    public const int MaximumEncodedBytes = 64 * 1024;

    /// <summary>
    /// CamelCase maps the record properties to the JSON names, so Payload reads "payload" and V
    /// reads "v".
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    /// <summary>
    /// Null when the constructor rejected the key; Verify and IsAvailable test this.
    /// </summary>
    private readonly Ed25519PublicKeyParameters? _publicKey;
    /// <summary>
    /// Ordinal comparison means a revoked id matches only if it is identical, case included.
    /// </summary>
    private readonly HashSet<string> _revokedIds;

    internal bool IsAvailable => _publicKey is not null;

    public LicenseVerifier(string publicKeyBase64, IEnumerable<string>? revokedIds = null)
    {
        var key = new byte[Ed25519PublicKeyParameters.KeySize];
        // Decoding fails if the data overflows the key-sized buffer, and the read check rejects
        // shorter keys, so only an exact-length key passes.
        if (Convert.TryFromBase64String(publicKeyBase64, key, out var read)
            && read == key.Length
            && Ed25519.ValidatePublicKeyFull(key, 0))
        {
            _publicKey = new Ed25519PublicKeyParameters(key);
        }

        // A null list yields an empty set, so nothing is revoked.
        _revokedIds = new HashSet<string>(revokedIds ?? [], StringComparer.Ordinal);
    }

    public LicenseVerification Verify(string encoded, string? email = null)
    {
        if (_publicKey is null)
        {
            return new LicenseVerification(null, LicenseValidationError.VerifierUnavailable);
        }

        // License inputs are finite; reject absurd input before doing any work on it.
        if (encoded.Length > MaximumEncodedBytes
            || System.Text.Encoding.UTF8.GetByteCount(encoded) > MaximumEncodedBytes)
        {
            return new LicenseVerification(null, LicenseValidationError.Malformed);
        }

        try
        {
            // Tolerate paste artifacts: strip ALL whitespace before base64 decode.
            var trimmed = encoded.Trim();
            // A leading '{' is taken as a raw JSON envelope; anything else has its whitespace
            // removed and is decoded as base64.
            var decoded = trimmed.StartsWith('{')
                ? System.Text.Encoding.UTF8.GetBytes(trimmed)
                : Convert.FromBase64String(new string([.. trimmed.Where(c => !char.IsWhiteSpace(c))]));

            var envelope = JsonSerializer.Deserialize<LicenseEnvelope>(decoded, JsonOptions);
            if (envelope?.Payload is null || envelope.Signature is null)
            {
                return new LicenseVerification(null, LicenseValidationError.Malformed);
            }

            // These bytes are verified and parsed as they are, never re-serialized, so the
            // signature covers exactly what is read.
            var payloadBytes = Convert.FromBase64String(envelope.Payload);
            var signatureBytes = Convert.FromBase64String(envelope.Signature);

            var verifier = new Ed25519Signer();
            verifier.Init(false, _publicKey);
            verifier.BlockUpdate(payloadBytes, 0, payloadBytes.Length);
            if (!verifier.VerifySignature(signatureBytes))
            {
                return new LicenseVerification(null, LicenseValidationError.InvalidSignature);
            }

            // Parsing happens only after the signature has passed.
            var payload = JsonSerializer.Deserialize<LicensePayload>(payloadBytes, JsonOptions);
            return payload is null
                ? new LicenseVerification(null, LicenseValidationError.Malformed)
                : CheckPayload(payload, email);
        }
        catch (Exception exception) when (exception is JsonException or FormatException)
        {
            // Bad base64 or JSON is reported as Malformed; any other exception type propagates.
            return new LicenseVerification(null, LicenseValidationError.Malformed);
        }
    }

    private LicenseVerification CheckPayload(LicensePayload payload, string? email)
    {
        // Only version 1 is accepted.
        if (payload.V != 1)
        {
            return new LicenseVerification(null, LicenseValidationError.UnsupportedVersion);
        }

        // Tier names must match exactly in lowercase; any other value becomes null and is rejected
        // below.
        var tier = payload.Tier switch
        {
            "pro" => LicenseTier.Pro,
            "team" => LicenseTier.Team,
            _ => (LicenseTier?)null
        };
        var emailModel = NormalizeEmail(payload.Email);
        // ExpiresAt is optional: when absent the license has no expiry, but when present it must
        // parse.
        var expiresAt = ParseDate(payload.ExpiresAt);

        // Field checks come before the email and revocation checks, so a license with bad fields
        // reports InvalidFields even if it is revoked.
        if (tier is null
            || payload.Seats <= 0
            || string.IsNullOrWhiteSpace(payload.Id)
            || string.IsNullOrWhiteSpace(payload.OrderId)
            || string.IsNullOrWhiteSpace(payload.LicensedTo)
            || payload.Email is null || emailModel is null
            || ParseDate(payload.IssuedAt) is null || ParseDate(payload.UpdatesUntil) is null
            || (payload.ExpiresAt is not null && expiresAt is null))
        {
            return new LicenseVerification(null, LicenseValidationError.InvalidFields);
        }

        if (email is not null && emailModel != NormalizeEmail(email))
        {
            return new LicenseVerification(null, LicenseValidationError.EmailMismatch);
        }

        if (_revokedIds.Contains(payload.Id))
        {
            return new LicenseVerification(null, LicenseValidationError.Revoked);
        }

        // The payload's email is stored as given, not in normalized form.
        var license = new VerifiedLicense(
            payload.Id, tier.Value, payload.Seats, payload.LicensedTo, payload.Email, expiresAt);
        return new LicenseVerification(license, null);
    }

    /// <summary>
    /// License dates are calendar days. Accept ONLY the payload's own yyyy-MM-dd form.
    /// </summary>
    private static DateOnly? ParseDate(string? value) =>
        DateOnly.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var date) ? date : null;

    private static string? NormalizeEmail(string? value)
    {
        var normalized = value?.Trim().ToLowerInvariant();
        if (string.IsNullOrEmpty(normalized))
        {
            return null;
        }

        // Reject obvious non-addresses: a non-empty local part and a dot after the '@'.
        var at = normalized.IndexOf('@');
        return at <= 0 || normalized.IndexOf('.', at + 1) < 0 ? null : normalized;
    }

    private sealed record LicenseEnvelope(
        string? Payload,
        string? Signature);

    private sealed record LicensePayload(
        int V,
        string? Id,
        string? Tier,
        int Seats,
        string? IssuedAt,
        string? UpdatesUntil,
        string? ExpiresAt,
        string? OrderId,
        string? LicensedTo,
        string? Email);
}
