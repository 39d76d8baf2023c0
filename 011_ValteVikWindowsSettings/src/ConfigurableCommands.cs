/*
 * Defines the screenshot shortcut value with its validation and display text, a three-way
 * credential update, and a coordinator that commits preferences and credential changes one at a
 * time. All coordinator commits share a single-slot semaphore, so each load-modify-save and each
 * credential-plus-preferences write runs alone. A credential change sets a pending marker in the
 * preference store, writes the secret, saves preferences, then clears the marker. If the save
 * fails, the previous secret is written back and the marker is cleared. If that rollback also
 * fails, both errors are reported together.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace ValteVik.Windows.Settings;

/// <summary>Windows virtual key plus modifier flags.</summary>
public readonly record struct ScreenshotShortcut(int Key, ScreenshotShortcutModifiers Modifiers)
{
    /// <summary>Official application default shortcut.</summary>
    public static ScreenshotShortcut Default =>
        new ScreenshotShortcut(0x37, ScreenshotShortcutModifiers.Control | ScreenshotShortcutModifiers.Alt);

    /// <summary>
    /// Checks run in order and the first failure wins. Reserved modifier bits and reserved keys
    /// come first, then the Alt or Control requirement, then reserved combinations, then the
    /// supported key ranges.
    /// </summary>
    public ScreenshotShortcutIssue Validate()
    {
        // This mask covers every flag bit except Alt, Control and Shift, so any other modifier bit
        // makes the shortcut Reserved.
        const ScreenshotShortcutModifiers winOrExtended =
            ~(ScreenshotShortcutModifiers.Alt | ScreenshotShortcutModifiers.Control | ScreenshotShortcutModifiers.Shift);

        if ((Modifiers & winOrExtended) != 0 ||
            Key is 0x2C or 0x7B) // PrintScreen and F12 are reserved.
        {
            return ScreenshotShortcutIssue.Reserved;
        }

        var hasAlt = Modifiers.HasFlag(ScreenshotShortcutModifiers.Alt);
        var hasControl = Modifiers.HasFlag(ScreenshotShortcutModifiers.Control);
        // Shift alone is not enough. For example, Shift plus a letter returns NeedsModifier.
        if ((Modifiers & (ScreenshotShortcutModifiers.Alt | ScreenshotShortcutModifiers.Control)) == 0)
        {
            return ScreenshotShortcutIssue.NeedsModifier;
        }

        // These are fixed combinations that are refused even though they include an accepted
        // modifier.
        if ((hasAlt && Key is 0x09 or 0x1B or 0x20 or 0x73) ||
            (hasControl && Key == 0x1B) ||
            (hasControl && hasAlt && Key == 0x2E))
        {
            return ScreenshotShortcutIssue.Reserved;
        }

        // The accepted ranges are the keys that Display renders as letters A to Z, function keys
        // F1 to F24, or digits 0 to 9. Anything else returns UnsupportedKey.
        var supportedKey = Key is >= 0x41 and <= 0x5A or >= 0x70 and <= 0x87 or >= 0x30 and <= 0x39;
        return supportedKey ? ScreenshotShortcutIssue.None : ScreenshotShortcutIssue.UnsupportedKey;
    }

    /// <summary>
    /// Display is excluded from JSON because it is derived from Key and Modifiers.
    /// </summary>
    [JsonIgnore]
    public string Display
    {
        get
        {
            // Modifiers are always listed as Ctrl, Alt, Shift in that order, followed by the key.
            var parts = new System.Collections.Generic.List<string>(4);
            if (Modifiers.HasFlag(ScreenshotShortcutModifiers.Control)) parts.Add("Ctrl");
            if (Modifiers.HasFlag(ScreenshotShortcutModifiers.Alt)) parts.Add("Alt");
            if (Modifiers.HasFlag(ScreenshotShortcutModifiers.Shift)) parts.Add("Shift");
            // Function-key codes are numbered from 0x6F, so 0x70 gives F1 and 0x87 gives F24.
            // Other keys are shown as their character code, so the default 0x37 with Control and
            // Alt displays as Ctrl+Alt+7.
            parts.Add(Key is >= 0x70 and <= 0x87
                ? "F" + (Key - 0x6F).ToString(System.Globalization.CultureInfo.InvariantCulture)
                : ((char)Key).ToString());
            return string.Join("+", parts);
        }
    }
}

/// <summary>Prevents nullable secret state from leaking into the update API.</summary>
public sealed record SecretUpdate
{
    /// <summary>
    /// The constructor is private, so the only instances are Preserve, Delete, and a Replace that
    /// has passed the blank check.
    /// </summary>
    private SecretUpdate(SecretUpdateKind kind, string? value = null)
    {
        Kind = kind;
        Value = value;
    }

    public SecretUpdateKind Kind { get; }
    public string? Value { get; }

    public static SecretUpdate Preserve { get; } = new(SecretUpdateKind.Preserve);
    public static SecretUpdate Delete { get; } = new(SecretUpdateKind.Delete);

    /// <summary>
    /// Null, empty or whitespace-only replacements are rejected. Clearing the credential must go
    /// through Delete instead.
    /// </summary>
    public static SecretUpdate Replace(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) throw new InvalidDataException("A replacement credential cannot be blank.");
        return new SecretUpdate(SecretUpdateKind.Replace, value);
    }
}

/// <summary>Serializes preference saves and credential changes, restoring the previous credential when a save fails.</summary>
public sealed class SettingsCommitCoordinator
{
    private readonly AppPreferencesStore _preferencesStore;
    private readonly ISecretValueStore _secretStore;
    private readonly SemaphoreSlim _commitGate = new(1, 1);

    public SettingsCommitCoordinator(AppPreferencesStore preferencesStore, ISecretValueStore secretStore)
    {
        _preferencesStore = preferencesStore;
        _secretStore = secretStore;
    }

    /// <summary>
    /// This is true while a credential change marker is still set in the preference store, for
    /// example after the marker could not be cleared following a save.
    /// </summary>
    public bool CloudCredentialRecoveryRequired => _preferencesStore.HasPendingCloudCredentialChange;

    public Task<AppPreferences> ApplySharedBrandAsync(
        SharedBrandPreset preset,
        CancellationToken cancellationToken,
        Action? authorizePublish) =>
        SaveBrandChangeAsync(preset.ApplyTo, cancellationToken, authorizePublish);

    public Task<AppPreferences> SaveBrandLogoAsync(
        string? logoBase64,
        CancellationToken cancellationToken,
        Action? authorizePublish) =>
        SaveBrandChangeAsync(
            current => current with { BrandLogoBase64 = logoBase64 },
            cancellationToken,
            authorizePublish);

    /// <summary>
    /// The current preferences are loaded inside the gate and the change is applied to them. This
    /// way a concurrent commit cannot slip between the load and the save.
    /// </summary>
    private async Task<AppPreferences> SaveBrandChangeAsync(
        Func<AppPreferences, AppPreferences> apply,
        CancellationToken cancellationToken,
        Action? authorizePublish)
    {
        await _commitGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var current = await _preferencesStore.LoadAsync(cancellationToken).ConfigureAwait(false);
            return await _preferencesStore.SaveAsync(
                apply(current),
                cancellationToken,
                authorizePublish).ConfigureAwait(false);
        }
        finally
        {
            _commitGate.Release();
        }
    }

    /// <summary>Atomically remembers document export defaults on top of the committed preferences.</summary>
    public async Task<AppPreferences> RememberDocumentExportAsync(
        DocumentExportDefaults defaults,
        Func<bool> hasPaidAccess,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(defaults);
        ArgumentNullException.ThrowIfNull(hasPaidAccess);

        await _commitGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Entitlement is checked before loading and again on the unchanged path. It is also
            // passed to the store as the publish callback, so paid-only defaults are checked again
            // on the save path.
            RequireEntitledDefaults();
            var current = await _preferencesStore.LoadAsync(cancellationToken).ConfigureAwait(false);
            var updated = AppPreferencesStore.Normalize(defaults.ApplyTo(current));
            // When normalization leaves the preferences equal to the committed ones, nothing is
            // written and the loaded value is returned.
            if (updated == current)
            {
                RequireEntitledDefaults();
                return current;
            }

            return await _preferencesStore.SaveAsync(
                updated,
                cancellationToken,
                RequireEntitledDefaults).ConfigureAwait(false);
        }
        finally
        {
            _commitGate.Release();
        }

        void RequireEntitledDefaults()
        {
            if (defaults.RequiresPaidAccess && !hasPaidAccess())
            {
                throw new UnauthorizedAccessException(
                    "Document branding and PDF preferences require paid access.");
            }
        }
    }

    public async Task<AppPreferences> SaveAsync(
        AppPreferences preferences,
        SecretUpdate secretUpdate,
        CancellationToken cancellationToken = default,
        Action? authorizePublish = null)
    {
        // Normalization and the cancellation check happen before waiting on the gate. Invalid
        // input therefore fails without blocking other commits.
        var normalized = AppPreferencesStore.Normalize(preferences);
        cancellationToken.ThrowIfCancellationRequested();
        ArgumentNullException.ThrowIfNull(secretUpdate);
        await _commitGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Preserve only saves preferences, without touching the secret or the pending marker.
            if (secretUpdate.Kind == SecretUpdateKind.Preserve)
            {
                return await _preferencesStore.SaveAsync(normalized, cancellationToken, authorizePublish)
                    .ConfigureAwait(false);
            }

            // If a change is already pending, the stored secret is not read as a rollback value.
            // The catch filter below then skips rollback, so the error propagates and the marker
            // stays set.
            var alreadyNeedsRecovery = CloudCredentialRecoveryRequired;
            var previousSecret = alreadyNeedsRecovery ? null : _secretStore.Read();
            // The marker is set before the secret is written, so a crash between the two writes
            // leaves CloudCredentialRecoveryRequired true.
            _preferencesStore.BeginCloudCredentialChange();
            AppPreferences committed;
            try
            {
                // Delete is stored as an empty string. Replace always carries a non-blank value,
                // so the null-forgiving operator holds.
                _secretStore.Save(secretUpdate.Kind == SecretUpdateKind.Delete ? string.Empty : secretUpdate.Value!);
                committed = await _preferencesStore.SaveAsync(normalized, cancellationToken, authorizePublish)
                    .ConfigureAwait(false);
            }
            catch (Exception error) when (!alreadyNeedsRecovery)
            {
                try
                {
                    // The secret that was read earlier is restored, or an empty string if none was
                    // read. The marker is cleared only after that write succeeds.
                    _secretStore.Save(previousSecret ?? string.Empty);
                    _preferencesStore.CompleteCloudCredentialChange();
                }
                catch (Exception rollbackError)
                {
                    // The original failure becomes the inner exception and the rollback failure is
                    // kept alongside it.
                    throw new SettingsCommitException(error, rollbackError);
                }
                // When rollback succeeds, the original exception is rethrown unchanged.
                throw;
            }
            try
            {
                // The commit has already succeeded at this point. Only IO and access errors from
                // clearing the marker are swallowed, and any other exception still propagates.
                _preferencesStore.CompleteCloudCredentialChange();
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                // The pending marker stays set, so a later save or recovery can settle it.
            }
            return committed;
        }
        finally
        {
            _commitGate.Release();
        }
    }
}

/// <summary>A credential change and its compensating preference-marker rollback both failed.</summary>
public sealed class SettingsCommitException : IOException
{
    /// <summary>
    /// The primary error is also passed to the base constructor as InnerException.
    /// </summary>
    public SettingsCommitException(Exception primaryError, Exception rollbackError)
        : base(
            "The settings commit failed and the previous credential could not be restored.",
            primaryError)
    {
        PrimaryError = primaryError;
        RollbackError = rollbackError;
    }

    public Exception PrimaryError { get; }
    public Exception RollbackError { get; }
}
