/*
 * Checks Windows privacy and device-access settings for the camera and microphone, and turns
 * failures into resource keys. CaptureMediaPrivacy combines the app capability status with
 * device-class access: IsBlocked is a passive check, while AuthorizeAsync may show the system
 * prompt. CaptureMicrophoneAccess builds on them. UnavailableReason gives a quick check for the UI
 * from a device catalog, and VerifyAsync actually opens the chosen microphone with MediaCapture.
 * Both return null when the microphone is usable, or a key naming the problem.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Media.Capture;
using Windows.Media.Devices;
using Windows.Security.Authorization.AppCapabilityAccess;
namespace ValteVik.Windows;

internal static class CaptureMediaPrivacy {
    /// <summary>
    /// HRESULT compared against exception HResult values to tell permission failures from other
    /// device errors.
    /// </summary>
    internal const int AccessDenied = unchecked((int)0x80070005);

    internal static bool IsCameraBlocked() => IsBlocked("webcam", DeviceClass.VideoCapture);
    internal static bool IsPermissionDenied(Exception error)
        => error is UnauthorizedAccessException || error.HResult == AccessDenied;
    /// <summary>
    /// The exception types treated as expected privacy or device failures; any other exception
    /// passes through the callers' filters.
    /// </summary>
    internal static bool IsDeviceException(Exception error) => error is
        UnauthorizedAccessException or COMException or InvalidOperationException or ArgumentException or FileNotFoundException;

    /// <summary>
    /// UserPromptRequired never counts as blocked, because the user can still be asked. A null
    /// status, when no capability could be created, falls back to the device-class check. For
    /// example, status Allowed with device access DeniedBySystem returns true. Permission
    /// exceptions count as blocked; other device exceptions do not.
    /// </summary>
    internal static bool IsBlocked(string capabilityName, DeviceClass deviceClass) {
        try {
            var status = ReadCapability(capabilityName)?.CheckAccess();
            return status != AppCapabilityAccessStatus.UserPromptRequired
                && (IsDenied(status) || IsDeviceAccessDenied(deviceClass));
        } catch (Exception error) when (IsDeviceException(error)) {
            return IsPermissionDenied(error);
        }
    }

    /// <summary>
    /// Prompts only when the capability exists and still needs a prompt. Cancellation is checked
    /// before and after, and a status still at UserPromptRequired returns false.
    /// </summary>
    internal static async Task<bool> AuthorizeAsync(
        string capabilityName,
        DeviceClass deviceClass,
        CancellationToken cancellationToken
    ) {
        cancellationToken.ThrowIfCancellationRequested();
        var capability = ReadCapability(capabilityName);
        var status = capability?.CheckAccess();
        if (capability is not null && status == AppCapabilityAccessStatus.UserPromptRequired) {
            status = await capability.RequestAccessAsync().AsTask(cancellationToken);
        }
        cancellationToken.ThrowIfCancellationRequested();
        return status != AppCapabilityAccessStatus.UserPromptRequired
            && !IsDenied(status)
            && !IsDeviceAccessDenied(deviceClass);
    }

    private static bool IsDenied(AppCapabilityAccessStatus? status)
        => status is AppCapabilityAccessStatus.DeniedByUser or AppCapabilityAccessStatus.DeniedBySystem;

    private static bool IsDeviceAccessDenied(DeviceClass deviceClass) => DeviceAccessInformation
            .CreateFromDeviceClass(deviceClass)
            .CurrentStatus is DeviceAccessStatus.DeniedByUser or DeviceAccessStatus.DeniedBySystem;

    /// <summary>
    /// Unsupported-capability errors give null, but a COMException with AccessDenied propagates so
    /// callers treat it as a permission denial.
    /// </summary>
    private static AppCapability? ReadCapability(string capabilityName) {
        try {
            return AppCapability.Create(capabilityName);
        } catch (Exception error) when (
            error is ArgumentException or
                InvalidOperationException or
                COMException { HResult: not AccessDenied }
        ) {
            return null;
        }
    }
}

internal static class CaptureMicrophoneAccess {
    internal static bool IsBlocked() => CaptureMediaPrivacy.IsBlocked("microphone", DeviceClass.AudioCapture);
    /// <summary>
    /// Permission is checked first, then the catalog. Among failures, an empty device list gives
    /// "none" and anything else gives "unavailable".
    /// </summary>
    internal static string? UnavailableReason(Services.RecordingMicrophones catalog, string? endpointID) => IsBlocked()
        ? "CaptureMicrophonePermission"
        : catalog.CanRecord(endpointID) ? null : catalog.Devices.Count == 0
            ? "CaptureMediaDeviceNone"
            : "CaptureMicrophoneUnavailable";

    /// <summary>
    /// A null endpoint resolves to the default device ID, otherwise to a matching device interface.
    /// The MediaCapture is disposed after a successful initialization. OperationCanceledException
    /// is not caught, so cancellation propagates to the caller.
    /// </summary>
    internal static async Task<string?> VerifyAsync(string? endpointID, CancellationToken cancellationToken) {
        try {
            if (!await CaptureMediaPrivacy.AuthorizeAsync(
                    "microphone",
                    DeviceClass.AudioCapture,
                    cancellationToken))
                return "CaptureMicrophonePermission";
            var deviceId = endpointID is null
                ? Services.RecordingMicrophone.ReadDefaultDeviceID()
                : await FindDeviceInterfaceAsync(endpointID, cancellationToken);
            if (string.IsNullOrEmpty(deviceId)) return "CaptureMicrophoneUnavailable";

            using var microphone = new MediaCapture();
            await microphone.InitializeAsync(new MediaCaptureInitializationSettings {
                AudioDeviceId = deviceId,
                StreamingCaptureMode = StreamingCaptureMode.Audio,
            }).AsTask(cancellationToken);
            return null;
        } catch (UnauthorizedAccessException) {
            return "CaptureMicrophonePermission";
        } catch (COMException error) {
            return error.HResult == CaptureMediaPrivacy.AccessDenied
                ? "CaptureMicrophonePermission"
                : "CaptureMicrophoneUnavailable";
        } catch (Exception error) when (error is InvalidOperationException or FileNotFoundException) {
            return "CaptureMicrophoneUnavailable";
        }
    }

    /// <summary>
    /// Enumerates audio capture interfaces together with their DeviceInstanceId property. It
    /// returns the ID of the first enabled one whose interface ID or instance ID matches the
    /// endpoint, or null when none matches.
    /// </summary>
    private static async Task<string?> FindDeviceInterfaceAsync(string endpointID, CancellationToken cancellationToken) {
        var devices = await DeviceInformation.FindAllAsync(
            MediaDevice.GetAudioCaptureSelector(),
            ["System.Devices.DeviceInstanceId"]).AsTask(cancellationToken);
        return devices.FirstOrDefault(device => device.IsEnabled && (
            Services.RecordingMicrophone.MatchesDeviceInterface(device.Id, endpointID) ||
            (device.Properties.TryGetValue("System.Devices.DeviceInstanceId", out var value) &&
                value is string deviceInstance &&
                Services.RecordingMicrophone.MatchesDeviceInterface(deviceInstance, endpointID))))
            ?.Id;
    }
}
