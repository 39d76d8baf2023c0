using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;

namespace ValteVik.Windows.Licensing;

public sealed record ActivationGrant(string EncodedLicense, string LicenseId, int Used, bool? Reused);

public sealed record ActivationDevice(string? Name);

public sealed record ActivationRejection(ActivationFailure Reason, DateOnly? ExpiresAt = null)
{
    public int Used { get; init; }
    public int Seats { get; init; }
    public IReadOnlyList<ActivationDevice>? Devices { get; init; }
}

public sealed record ActivationResult(ActivationGrant? Grant, ActivationRejection? Rejection);

/// <summary>
/// Client of the licence activation service. The address is injected as assembly metadata
/// ("ValteVikActivationService") like the public key. Every call answers Unreachable, or null, when
/// the service cannot be reached or fails on its side; a definite refusal comes back as its reason.
/// </summary>
public sealed class ActivationClient : IDisposable
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Read once per process. The assembly metadata value overrides the built-in address.
    /// </summary>
    private static readonly Uri DefaultService = new(
        typeof(ActivationClient).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(static attribute => attribute.Key == "ValteVikActivationService")?.Value
        ?? "https://vendor.example/api/activation/");
    private readonly HttpClient _http;

    public ActivationClient() : this(DefaultService)
    {
    }

    internal ActivationClient(Uri service, HttpMessageHandler? handler = null)
    {
        // Each client owns its HttpClient and disposes it in Dispose.
        _http = handler is null ? new HttpClient() : new HttpClient(handler);
        _http.BaseAddress = service;
        // A timeout surfaces as OperationCanceledException without caller cancellation, which
        // PostAsync reports as Unreachable.
        _http.Timeout = TimeSpan.FromSeconds(30);
    }

    public async Task<ActivationResult> ActivateAsync(
        string serial, string? email, string fingerprint, string deviceName, CancellationToken cancellationToken)
    {
        (Reply? reply, ActivationRejection? rejection) = await PostAsync(
            "activate", new { serial, email, fingerprint, deviceName }, cancellationToken).ConfigureAwait(false);
        if (rejection is not null) return new(null, rejection);
        // A success with no licence or ID is treated as a plain refusal. A negative seat count is
        // clamped to 0.
        return reply is { License: { Length: > 0 } license, LicenseId: { Length: > 0 } id }
            ? new(new(license, id, Math.Max(0, reply.Used), reply.Reused), null)
            : new(null, new(ActivationFailure.Rejected));
    }

    public async Task<ActivationFailure?> DeactivateAsync(
        string encodedLicense, string fingerprint, CancellationToken cancellationToken = default)
    {
        (_, ActivationRejection? rejection) = await PostAsync(
            "deactivate", new { license = encodedLicense, fingerprint }, cancellationToken).ConfigureAwait(false);
        // Null means the seat was released.
        return rejection?.Reason;
    }

    /// <returns>True when the seat is still active, false when the service refused it, null without an answer.</returns>
    public async Task<bool?> HeartbeatAsync(
        string encodedLicense, string fingerprint, CancellationToken cancellationToken = default)
    {
        (_, ActivationRejection? rejection) = await PostAsync(
            "heartbeat", new { license = encodedLicense, fingerprint }, cancellationToken).ConfigureAwait(false);
        return rejection?.Reason switch
        {
            null => true,
            ActivationFailure.Unreachable => null,
            _ => false
        };
    }

    /// <returns>Whether the seat is active and the service's reason when it is not; null without an answer.</returns>
    public async Task<(bool available, ActivationFailure? current)?> ReadSeatStatusAsync(
        string encodedLicense, string fingerprint, CancellationToken cancellationToken = default)
    {
        (_, ActivationRejection? rejection) = await PostAsync(
            "status", new { license = encodedLicense, fingerprint }, cancellationToken).ConfigureAwait(false);
        // No answer gives null, not false, so callers can keep the last known state.
        if (rejection is { Reason: ActivationFailure.Unreachable }) return null;
        return rejection is null ? (true, null) : (false, rejection.Reason);
    }

    private async Task<(Reply? Reply, ActivationRejection? Rejection)> PostAsync(
        string path, object body, CancellationToken cancellationToken)
    {
        try
        {
            using HttpResponseMessage response = await _http.PostAsJsonAsync(path, body, JsonOptions, cancellationToken)
                .ConfigureAwait(false);
            // Busy or failing servers are retried later rather than read as a refusal.
            if ((int)response.StatusCode >= 500 || response.StatusCode is HttpStatusCode.RequestTimeout or HttpStatusCode.TooManyRequests)
                return (null, new(ActivationFailure.Unreachable));
            // An unreadable body leaves reply null, and the status code alone then decides.
            Reply? reply = null;
            try
            {
                reply = await response.Content.ReadFromJsonAsync<Reply>(JsonOptions, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception error) when (error is JsonException or NotSupportedException)
            {
            }
            // A success status whose body names an error still counts as a refusal.
            if (response.IsSuccessStatusCode && reply?.Error is null) return (reply, null);
            // Only an exact yyyy-MM-dd date is kept; anything else gives no expiry.
            DateOnly? expiresAt = DateOnly.TryParseExact(reply?.ExpiresAt, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out DateOnly date) ? date : null;
            return (null, new(Failure(reply?.Error), expiresAt)
            {
                Used = reply?.Used ?? 0, Seats = reply?.Seats ?? 0, Devices = reply?.Devices
            });
        }
        catch (Exception error) when (error is HttpRequestException
            || error is OperationCanceledException && !cancellationToken.IsCancellationRequested)
        {
            return (null, new(ActivationFailure.Unreachable));
        }
    }

    /// <summary>Service codes name the failures ("seats_full" or "SeatsFull"); anything else is a plain refusal.</summary>
    private static ActivationFailure Failure(string? code)
    {
        // "seats_full" becomes "seatsfull" and matches SeatsFull ignoring case. A null or unknown
        // code gives Rejected, and the service can never produce Unreachable.
        string name = code?.Replace("_", "", StringComparison.Ordinal) ?? string.Empty;
        return Enum.GetValues<ActivationFailure>().FirstOrDefault(
            value => value != ActivationFailure.Unreachable && value.ToString().Equals(name, StringComparison.OrdinalIgnoreCase),
            ActivationFailure.Rejected);
    }

    private sealed record Reply(
        string? License, string? LicenseId, int Used, bool? Reused, string? Error, string? ExpiresAt,
        int? Seats, ActivationDevice[]? Devices);

    public void Dispose() => _http.Dispose();
}
