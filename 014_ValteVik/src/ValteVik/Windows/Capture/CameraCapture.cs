using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.Devices;

namespace ValteVik.Windows.Capture;

/// <summary>A camera as listed for the camera test; the list shows its name.</summary>
public sealed record CaptureDevice(string Id, string Name)
{
    public override string ToString() => Name;
}

public enum CameraCaptureFailure { Cancellation, PermissionDenied, NoFrame, Unavailable }

/// <summary>The enabled cameras, read through Windows.Devices.Enumeration.</summary>
public static class WindowsCameraAccess
{
    public static async Task<IReadOnlyList<CaptureDevice>> GetSelectableDevicesAsync(CancellationToken token) =>
        (await DeviceInformation.FindAllAsync(MediaDevice.GetVideoCaptureSelector()).AsTask(token))
            .Where(device => device.IsEnabled && !string.IsNullOrWhiteSpace(device.Id))
            .OrderBy(device => device.Name, StringComparer.CurrentCultureIgnoreCase)
            .Select(device => new CaptureDevice(device.Id, device.Name))
            .ToArray();

    /// <summary>The device as it is now; a camera that has gone away throws.</summary>
    public static async Task<CaptureDevice> GetDeviceAsync(string id, CancellationToken token)
    {
        var device = await DeviceInformation.CreateFromIdAsync(id).AsTask(token);
        return device is { IsEnabled: true }
            ? new CaptureDevice(device.Id, device.Name)
            : throw new InvalidOperationException("The camera is not available.");
    }
}

/// <summary>Opens a camera with MediaCapture and waits for its first video frame.</summary>
public sealed class CameraCapture : IAsyncDisposable
{
    private MediaCapture? _capture;
    private MediaFrameReader? _reader;
    private bool _started;

    public async Task StartRawAsync(CaptureDevice device, TimeSpan limit, CancellationToken token)
    {
        if (_capture is not null) throw new InvalidOperationException("The camera has already started.");
        _capture = new MediaCapture();
        await _capture.InitializeAsync(new MediaCaptureInitializationSettings
        {
            VideoDeviceId = device.Id,
            StreamingCaptureMode = StreamingCaptureMode.Video,
            SharingMode = MediaCaptureSharingMode.SharedReadOnly
        }).AsTask(token);
        var source = _capture.FrameSources.Values
            .Where(candidate => candidate.Info.SourceKind == MediaFrameSourceKind.Color)
            .OrderByDescending(candidate => candidate.Info.MediaStreamType == MediaStreamType.VideoPreview)
            .FirstOrDefault() ?? throw new TimeoutException("The camera has no colour stream.");
        _reader = await _capture.CreateFrameReaderAsync(source).AsTask(token);
        var frame = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _reader.FrameArrived += (sender, _) =>
        {
            using var latest = sender.TryAcquireLatestFrame();
            if (latest?.VideoMediaFrame is not null) frame.TrySetResult();
        };
        _started = await _reader.StartAsync().AsTask(token) == MediaFrameReaderStartStatus.Success;
        if (!_started) throw new InvalidOperationException("The camera stream could not start.");
        await frame.Task.WaitAsync(limit, token);
    }

    public async Task StopAsync()
    {
        if (_reader is { } reader)
        {
            _reader = null;
            if (_started) await reader.StopAsync();
            reader.Dispose();
        }
        _started = false;
        _capture?.Dispose();
        _capture = null;
    }

    public async ValueTask DisposeAsync() => await StopAsync();

    public static CameraCaptureFailure ClassifyForDiagnostics(Exception error, CancellationToken token) =>
        error is OperationCanceledException || token.IsCancellationRequested ? CameraCaptureFailure.Cancellation
        : CaptureMediaPrivacy.IsPermissionDenied(error) ? CameraCaptureFailure.PermissionDenied
        : error is TimeoutException ? CameraCaptureFailure.NoFrame
        : CameraCaptureFailure.Unavailable;

    public static string UserVisibleMessageKey(CameraCaptureFailure failure) => failure switch
    {
        CameraCaptureFailure.PermissionDenied => "CaptureCameraPermission",
        CameraCaptureFailure.NoFrame => "CaptureCameraNoFrame",
        _ => "CaptureCameraUnavailable"
    };
}
