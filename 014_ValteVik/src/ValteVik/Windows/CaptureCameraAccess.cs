/*
 * Lists the enabled video capture devices and checks in stages whether a chosen camera can be
 * used: a privacy-block check, a check that the device is listed, an authorization request, then
 * opening the camera in shared read-only mode and waiting for a first video frame. CheckAsync runs
 * VerifySelectionAsync first and opens the device only when that returns Ready. Exceptions that
 * CaptureMediaPrivacy.IsDeviceException accepts become PermissionDenied or Unavailable through
 * DeviceError; all other exceptions propagate. IssueKey turns each non-Ready result into a text
 * key for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.Devices;
using Windows.Foundation;

namespace ValteVik.Windows;

internal static class CaptureCameraAccess
{
    /// <summary>
    /// Counted from the moment the frame reader has started; when it runs out, the result is
    /// NoFrame.
    /// </summary>
    private static readonly TimeSpan FirstFrameTimeout = TimeSpan.FromSeconds(5);

    internal static async Task<IReadOnlyList<CaptureCameraDevice>> ReadDevicesAsync(
        CancellationToken cancellationToken)
    {
        // AsTask with the token lets the caller cancel the WinRT enumeration, which then surfaces
        // as an OperationCanceledException.
        var devices = await DeviceInformation
            .FindAllAsync(MediaDevice.GetVideoCaptureSelector())
            .AsTask(cancellationToken);
        // Drops disabled devices and those with a blank Id, and sorts by name so repeated reads
        // give a stable order that callers can compare element by element.
        return devices
            .Where(device => device.IsEnabled && !string.IsNullOrWhiteSpace(device.Id))
            .OrderBy(device => device.Name, StringComparer.CurrentCultureIgnoreCase)
            .Select(device => new CaptureCameraDevice(device.Id, device.Name, device.IsDefault))
            .ToArray();
    }

    /// <summary>
    /// Null means there is nothing to report; any value not listed, such as Unavailable, falls
    /// through to the unavailable key.
    /// </summary>
    internal static string? IssueKey(CaptureCameraCheck result) => result switch
    {
        CaptureCameraCheck.Ready => null,
        CaptureCameraCheck.PermissionDenied => "CaptureCameraPermission",
        CaptureCameraCheck.NoFrame => "CaptureCameraNoFrame",
        _ => "CaptureCameraUnavailable"
    };

    /// <summary>
    /// A null deviceID means the system default, so it only requires that at least one camera
    /// exists.
    /// </summary>
    internal static async Task<CaptureCameraCheck> VerifySelectionAsync(
        string? deviceID,
        CancellationToken cancellationToken)
    {
        try
        {
            if (CaptureMediaPrivacy.IsCameraBlocked()) return CaptureCameraCheck.PermissionDenied;
            var devices = await ReadDevicesAsync(cancellationToken);
            // Because && binds tighter than ||, this fails on an empty list, or on a specific ID
            // that isn't listed; "ABC" matches a listed "abc".
            if (devices.Count == 0 || deviceID is not null && !devices.Any(device =>
                    string.Equals(device.ID, deviceID, StringComparison.OrdinalIgnoreCase)))
                return CaptureCameraCheck.Unavailable;
            return await CaptureMediaPrivacy.AuthorizeAsync("webcam", DeviceClass.VideoCapture, cancellationToken)
                ? CaptureCameraCheck.Ready
                : CaptureCameraCheck.PermissionDenied;
        }
        catch (Exception error) when (CaptureMediaPrivacy.IsDeviceException(error))
        {
            return DeviceError(error);
        }
    }

    internal static async Task<CaptureCameraCheck> CheckAsync(
        string? deviceID,
        CancellationToken cancellationToken)
    {
        var authorized = await VerifySelectionAsync(deviceID, cancellationToken);
        if (authorized != CaptureCameraCheck.Ready) return authorized;
        try
        {
            // Disposal releases the camera on every return path, including the early Unavailable
            // one.
            using var capture = new MediaCapture();
            // An empty VideoDeviceId lets MediaCapture pick the default camera; SharedReadOnly
            // opens it without taking exclusive control.
            var settings = new MediaCaptureInitializationSettings
            {
                VideoDeviceId = deviceID ?? string.Empty,
                StreamingCaptureMode = StreamingCaptureMode.Video,
                SharingMode = MediaCaptureSharingMode.SharedReadOnly
            };
            await capture.InitializeAsync(settings).AsTask(cancellationToken);
            // Guards against MediaCapture binding a different device than the one requested, which
            // would otherwise test the wrong camera.
            if (deviceID is not null &&
                !string.Equals(
                    capture.MediaCaptureSettings.VideoDeviceId,
                    deviceID,
                    StringComparison.OrdinalIgnoreCase))
                return CaptureCameraCheck.Unavailable;
            return await ReadFirstFrameAsync(capture, cancellationToken);
        }
        catch (Exception error) when (CaptureMediaPrivacy.IsDeviceException(error))
        {
            return DeviceError(error);
        }
    }

    private static CaptureCameraCheck DeviceError(Exception error) =>
        CaptureMediaPrivacy.IsPermissionDenied(error)
            ? CaptureCameraCheck.PermissionDenied
            : CaptureCameraCheck.Unavailable;

    private static async Task<CaptureCameraCheck> ReadFirstFrameAsync(
        MediaCapture capture,
        CancellationToken cancellationToken)
    {
        // Ordering by the boolean puts preview sources before record sources; with no colour
        // preview or record source there is nothing to read.
        var source = capture.FrameSources.Values
            .Where(candidate => candidate.Info.SourceKind == MediaFrameSourceKind.Color &&
                (candidate.Info.MediaStreamType == MediaStreamType.VideoPreview ||
                 candidate.Info.MediaStreamType == MediaStreamType.VideoRecord))
            .OrderByDescending(candidate => candidate.Info.MediaStreamType == MediaStreamType.VideoPreview)
            .FirstOrDefault();
        if (source is null) return CaptureCameraCheck.NoFrame;
        using var reader = await capture.CreateFrameReaderAsync(source).AsTask(cancellationToken);
        // Continuations run asynchronously so the awaiting code does not resume inline on the
        // frame event thread inside TrySetResult.
        var firstFrame = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The event can fire many times; TrySetResult lets only the first outcome count, and a
        // frame without VideoMediaFrame leaves the task pending.
        void OnFrameArrived(MediaFrameReader sender, MediaFrameArrivedEventArgs args)
        {
            try
            {
                using var frame = sender.TryAcquireLatestFrame();
                if (frame?.VideoMediaFrame is not null) firstFrame.TrySetResult(true);
            }
            catch (Exception error) when (error is COMException or InvalidOperationException)
            {
                firstFrame.TrySetResult(false);
            }
        }
        var started = false;
        // Subscribed before StartAsync so the earliest frames are not missed.
        reader.FrameArrived += OnFrameArrived;
        try
        {
            try
            {
                started = await reader.StartAsync().AsTask(cancellationToken) ==
                    MediaFrameReaderStartStatus.Success;
                if (!started) return CaptureCameraCheck.Unavailable;
                // WaitAsync throws TimeoutException after five seconds, caught below as NoFrame;
                // cancellation is not caught here.
                return await firstFrame.Task.WaitAsync(FirstFrameTimeout, cancellationToken)
                    ? CaptureCameraCheck.Ready
                    : CaptureCameraCheck.NoFrame;
            }
            catch (TimeoutException)
            {
                return CaptureCameraCheck.NoFrame;
            }
        }
        finally
        {
            reader.FrameArrived -= OnFrameArrived;
            // Stopped only after a successful start.
            if (started) await reader.StopAsync();
        }
    }
}
