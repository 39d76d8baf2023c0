/*
 * Runs one screen recording session at a time on Windows. Starting resolves and checks a
 * primary-display, window or region target, creates a per-session folder holding session.json, and
 * starts a ScreenRecorderLib recorder that writes a fragmented MP4. It can also start an optional
 * camera, and it starts mouse and keyboard monitors whose interactions become draft steps in the
 * manifest. Start, pause/resume, manual capture and stop are serialized by _captureTransitionGate.
 * Manifest writes go through _manifestWriteGate, native recorder calls through
 * _nativeRecorderGate, and step edits, key hints and state resets through _stepEditRequestGate.
 * Optional live cloud planning is owned through an atomically swapped record, and its proposals
 * are merged into the draft. ReleaseRecorder returns every per-session field to its idle value so
 * the next start can run.
 */
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using ScreenRecorderLib;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Project;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Services;

public sealed partial class WindowsVideoRecorder : IDisposable
{
    private readonly LocalDocumentPlanner _localDocumentPlanner = new();
    /// <summary>
    /// Non-null while a native recorder exists. StartCoreAsync refuses to start when it is set, and
    /// ReleaseNativeRecorder clears it under _nativeRecorderGate.
    /// </summary>
    private Recorder? _recorder;
    /// <summary>
    /// Recording clock for step times, key hints and the camera offset. It is restarted only after
    /// the first video frame arrives and is stopped while paused, so its value follows video time
    /// rather than wall time.
    /// </summary>
    private readonly Stopwatch _elapsed = new();
    /// <summary>
    /// Key-hint labels paired with video times, guarded by _stepEditRequestGate and capped at
    /// 100,000 entries. An entry with an empty label marks a pause.
    /// </summary>
    private readonly List<RecordingKeystrokeSample> _recordedKeys = [];
    /// <summary>
    /// Holds the options of the running session and is reset to Default by ReleaseRecorder.
    /// </summary>
    private RecordingCaptureOptions _activeCaptureOptions = RecordingCaptureOptions.Default;
    /// <summary>
    /// Replaced as a whole (with expressions), never edited in place. Readers copy the field into a
    /// local once, so every check and snapshot they make sees the same instance. Writers save to
    /// disk before assigning.
    /// </summary>
    private volatile SessionManifest? _manifest;
    private string? _projectDirectory;
    private string? _videoPath;
    private RecordingCursorCapture? _cursorCapture;
    private WindowsCameraRecording? _cameraRecording;
    /// <summary>
    /// Non-null once a camera pause or resume change has failed. From then on the camera is treated
    /// as interrupted and left alone. The task result reports whether the camera file could still
    /// be finalized, and it is false when the camera was disposed without finalizing.
    /// </summary>
    private Task<bool>? _interruptedCameraFinalization;
    /// <summary>
    /// Offset between the clock restart at the first screen frame and the start of the camera
    /// request. It is later used to place the camera track inside the screen video.
    /// </summary>
    private TimeSpan _cameraDelay;
    internal bool CameraInterrupted => _interruptedCameraFinalization is not null;
    /// <summary>
    /// Completes when the native recorder reports completion, or faults when it reports failure.
    /// Checks written as `?.Task.IsCompleted != false` treat both a null source and a completed one
    /// as "not recording".
    /// </summary>
    private TaskCompletionSource? _completion;
    private MouseInteractionMonitor? _interactionMonitor;
    private KeyboardInteractionMonitor? _keyboardInteractionMonitor;
    /// <summary>
    /// Serializes start, pause/resume, manual capture and stop so these transitions never
    /// interleave.
    /// </summary>
    private readonly SemaphoreSlim _captureTransitionGate = new(1, 1);
    /// <summary>
    /// Serializes manifest saves so the file on disk and _manifest are replaced in the same order.
    /// </summary>
    private readonly SemaphoreSlim _manifestWriteGate = new(1, 1);
    /// <summary>
    /// Guards every native recorder call (Stop, Pause, Resume, TakeSnapshot, Dispose) so a snapshot
    /// can never run against a recorder that is being stopped or disposed.
    /// </summary>
    private readonly object _nativeRecorderGate = new();
    /// <summary>
    /// Guards _recordedKeys, _pendingStepEdit, the creation of a live planner and the per-session
    /// reset in ReleaseRecorder.
    /// </summary>
    private readonly object _stepEditRequestGate = new();
    /// <summary>
    /// The step edit currently running. QueueStepEdit drops new edit requests until this task
    /// completes, so at most one edit is in flight.
    /// </summary>
    private Task _pendingStepEdit = Task.CompletedTask;
    /// <summary>
    /// Set when teardown begins. Frame callbacks, screenshots, key hints, planning and edit
    /// queueing check it and back off.
    /// </summary>
    private volatile bool _stopping;
    private volatile bool _paused;
    /// <summary>
    /// Request and step text saved only after a start fully succeeds, for use by
    /// CaptureManualStepAsync. ReleaseRecorder clears it.
    /// </summary>
    private (RecordingRequest Request, CaptureStepText StepText)? _manualCaptureContext;
    private volatile bool _disposed;
    /// <summary>
    /// Current live-planning owner. It is read with Volatile.Read and changed only through
    /// Interlocked.Exchange or CompareExchange, so the owner is swapped atomically and a stale
    /// owner cannot clear a newer one.
    /// </summary>
    private LivePlanning? _livePlanning;

    /// <summary>
    /// Sessions are stored under the app storage root. StartCoreAsync checks any other root as a
    /// regular folder before using it.
    /// </summary>
    public static string DefaultStorageRoot =>
        Path.Combine(AppStoragePaths.Root, "Sessions");

    public TimeSpan Elapsed => _elapsed.Elapsed;
    public event Action<RecordingStepUpdate>? StepsChanged;
    public event Action<Guid>? CloudPlanningStateChanged;
    public event Action<Guid, RecordingKeyHint>? KeyHintCaptured;

    /// <summary>
    /// True only while the session is not stopping, a completion source exists and has not
    /// completed, and the keyboard monitor still confirms the hint. A null completion or a null
    /// monitor gives false.
    /// </summary>
    public bool IsKeyHintCurrent(RecordingKeyHint hint)
    {
        return !_stopping && _completion?.Task.IsCompleted == false &&
               _keyboardInteractionMonitor?.IsKeyHintCurrent(hint) == true;
    }

    /// <summary>
    /// Returns a step snapshot only for the unfinished draft whose Id matches, and null for a
    /// finished, replaced or absent session.
    /// </summary>
    public RecordingStepUpdate? ReadDraft(Guid sessionID)
    {
        var manifest = _manifest;
        return manifest is not null && !manifest.IsFinished && manifest.Id == sessionID
            ? Snapshot(manifest)
            : null;
    }

    /// <summary>
    /// Reports Preparing while the owning planner matches an unfinished draft that has no steps
    /// yet, and otherwise the planner's own state. A missing owner, a different session or a
    /// finished manifest all give Incomplete.
    /// </summary>
    public LiveCloudPlanningState ReadCloudPlanningState(Guid sessionId)
    {
        var owner = Volatile.Read(in _livePlanning);
        var manifest = _manifest;
        return owner is not null && owner.SessionId == sessionId &&
               manifest is not null && !manifest.IsFinished && manifest.Id == sessionId
            ? manifest.Steps.Count == 0
                ? LiveCloudPlanningState.Preparing
                : owner.Planner.State
            : LiveCloudPlanningState.Incomplete;
    }

    /// <summary>
    /// Keeps valid windows other than the excluded one, trims their titles, and drops windows whose
    /// title is empty or whose identity is unknown. It then keeps the first entry for each handle
    /// and sorts by title, culture-aware and case-insensitive. For example, a window listed twice
    /// with the same handle appears once in the result.
    /// </summary>
    public static IReadOnlyList<RecordableWindowInfo> GetRecordableWindows(
        nint excludedWindow = default)
    {
        return Recorder.GetWindows()
            .Where(window => window.IsValidWindow() &&
                             !WindowCaptureProtection.IsExcludedInputWindow(
                                 window.Handle, excludedWindow))
            .Select(window => new RecordableWindowInfo(
                window.Handle,
                window.Title.Trim(),
                WindowCaptureProtection.ReadIdentity(window.Handle)))
            .Where(window => window.Title.Length > 0 && window.Identity.IsKnown)
            .GroupBy(window => window.Handle)
            .Select(group => group.First())
            .OrderBy(window => window.Title, StringComparer.CurrentCultureIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Holds the transition gate for the whole start. When the high-resolution attempt throws
    /// HighResolutionRecordingStartException, StartCoreAsync has already cleaned up and rethrown,
    /// so a single retry with the H.264 fallback starts from idle state with a fresh session Id and
    /// folder.
    /// </summary>
    public async Task<RecordingStartResult> StartAsync(
        CaptureStepText stepText, RecordingRequest? request = null,
        nint excludedWindow = default,
        CancellationToken cancellationToken = default,
        RecordingCloudPlanningOptions? cloudPlanning = null,
        string? storageRoot = null,
        Func<int, int, bool>? isCaptureControlKey = null)
    {
        await _captureTransitionGate.WaitAsync(cancellationToken);
        try
        {
            // The root is resolved once so that both attempts use the same storage location.
            var root = storageRoot ?? DefaultStorageRoot;
            try
            {
                return await StartCoreAsync(stepText, request, excludedWindow,
                    cancellationToken, cloudPlanning, root, isCaptureControlKey);
            }
            catch (HighResolutionRecordingStartException error)
            {
                Trace.TraceWarning(
                    "High-resolution desktop capture could not start: {0}",
                    error.Message);
                // A start cancelled during the first attempt is not retried.
                cancellationToken.ThrowIfCancellationRequested();
                return await StartCoreAsync(stepText, request, excludedWindow,
                    cancellationToken, cloudPlanning, root, isCaptureControlKey,
                    h264Fallback: true);
            }
        }
        finally
        {
            _captureTransitionGate.Release();
        }
    }

    private async Task<RecordingStartResult> StartCoreAsync(
        CaptureStepText stepText, RecordingRequest? request, nint excludedWindow,
        CancellationToken cancellationToken,
        RecordingCloudPlanningOptions? cloudPlanning, string root,
        Func<int, int, bool>? isCaptureControlKey,
        bool h264Fallback = false)
    {
        // Preconditions: not disposed, not cancelled, and no recorder already active.
        ObjectDisposedException.ThrowIf(_disposed, this);
        cancellationToken.ThrowIfCancellationRequested();
        if (_recorder is not null)
        {
            throw new InvalidOperationException("A recording is already active.");
        }

        // Defaults to the primary display. Display and region targets get a confirmed display
        // here, and a target that cannot be confirmed throws
        // RecordingCaptureTargetChangedException before anything is created.
        request = ConfirmDisplayTarget(request ?? RecordingRequest.PrimaryDisplay);
        var recordingSource = CreateRecordingSource(request);
        var audioOptions = RecordingMicrophone.CreateAudioOptions(request.Options);
        var sessionID = Guid.NewGuid();
        // Keep attended end-to-end tests on their explicit scoped application-data root.
        if (!CaptureProjectLocation.FolderComparer.Equals(root, DefaultStorageRoot))
            CaptureProjectLocation.CheckRegularFolder(root);
        // Output size comes from the target. When the size is unknown the output is null, and the
        // bitrate falls back to 8,000,000.
        var videoQuality = QualityForTarget(request, h264Fallback);
        var videoBitrate = VideoBitrateForOutput(videoQuality);
        // The storage estimate depends on the bitrate and on whether a camera is recorded.
        // Insufficient space stops the start, while an unknown capacity only logs a warning.
        var storageDecision = RecordingStoragePolicy.EvaluateVolume(
            root, request.Options.RecordsCamera, videoBitrate);
        if (storageDecision.Kind == RecordingStorageDecisionKind.Insufficient)
            throw new InsufficientRecordingStorageException(storageDecision);
        if (storageDecision.Kind == RecordingStorageDecisionKind.CapacityUnavailable)
            Trace.TraceWarning(
                "Recording storage capacity is unavailable; start is allowed. " +
                $"Estimate={storageDecision.EstimatedVideoBytes}, Required={storageDecision.RequiredBytes}");
        // The folder is named after the upper-case session Id. An existing folder is refused so a
        // new session never writes into another session's files.
        var projectDirectory = Path.Combine(root, sessionID.ToString().ToUpperInvariant());
        if (Directory.Exists(projectDirectory))
            throw new IOException("The new capture directory already exists.");
        // These fields must be set before SaveManifestAsync, which throws without a project
        // directory.
        _projectDirectory = projectDirectory;
        _videoPath = Path.Combine(projectDirectory, "recording.mp4");
        _activeCaptureOptions = request.Options;
        var now = DateTimeOffset.UtcNow;
        // A new draft manifest (schema 2, IsFinished false) named after the UTC start time, for
        // example "ValteVik 2024-01-31 14.05.09", with an empty step list.
        _manifest = new SessionManifest
        {
            SchemaVersion = 2,
            OriginPlatform = CapturePlatform.Windows,
            Id = sessionID,
            Name = $"ValteVik {now:yyyy-MM-dd HH.mm.ss}",
            CreatedAt = now,
            UpdatedAt = now,
            Mode = request.Mode,
            Target = ManifestTarget(request.Kind),
            RegionRect = request.Region,
            SourceLanguage = stepText.Language,
            RecordingFile = "recording.mp4",
            Steps = [],
            Tags = [],
            IsFinished = false
        };
        // When EditableCursor is on, the pointer is left out of the video and tracked separately
        // by RecordingCursorCapture. Snapshots are PNG files taken on request and are not embedded
        // in the video.
        var options = new RecorderOptions
        {
            SourceOptions = new SourceOptions { RecordingSources = [recordingSource] },
            OutputOptions = new OutputOptions
            {
                RecorderMode = RecorderMode.Video,
                Stretch = StretchMode.Uniform
            },
            AudioOptions = audioOptions,
            SnapshotOptions = new SnapshotOptions
            {
                SnapshotsWithVideo = false, SnapshotFormat = ImageFormat.PNG
            },
            VideoEncoderOptions = new VideoEncoderOptions
            {
                IsFixedFramerate = true,
                IsFragmentedMp4Enabled = true,
                IsHardwareEncodingEnabled = true,
                IsLowLatencyEnabled = false,
                IsThrottlingDisabled = false
            },
            MouseOptions = new MouseOptions
            {
                IsMousePointerEnabled = !request.Options.EditableCursor,
                IsMouseClicksDetected = false
            },
            LogOptions = new LogOptions
            {
                IsLogEnabled = true, LogFilePath = Path.Combine(
                    _projectDirectory, "recording.log"), LogSeverityLevel = LogLevel.Info
            }
        };
        // Completed by the first recorded frame. RunContinuationsAsynchronously keeps awaiting
        // code from running inline on the native callback thread.
        var firstFrame = new TaskCompletionSource(
            TaskCreationOptions.RunContinuationsAsynchronously);
        var completion = new TaskCompletionSource(
            TaskCreationOptions.RunContinuationsAsynchronously);
        // Any failure from here on runs the cleanup in the catch block below before rethrowing.
        try
        {
            NativeRecordingQuality.Apply(options, videoQuality, videoBitrate);
            Directory.CreateDirectory(Path.Combine(projectDirectory, "images"));
            // session.json exists in the folder before the native recorder is created.
            await SaveManifestAsync(_manifest, cancellationToken);
            if (request.Options.RecordsCamera)
            {
                // The camera is prepared before screen capture starts, and any preparation failure
                // surfaces as RecordingCameraStartException.
                await PrepareCameraAsync(projectDirectory, request.Options.CameraDeviceID, cancellationToken);
            }
            // _completion is published before the recorder exists, so the state checks elsewhere
            // see an active session once _recorder is set.
            _completion = completion;
            var recorder = Recorder.CreateRecorder(options);
            _recorder = recorder;
            // TrySetResult and TrySetException let only the first outcome count; a later callback
            // is ignored.
            recorder.OnRecordingComplete += (_, _) => completion.TrySetResult();
            recorder.OnRecordingFailed += (_, args) =>
                completion.TrySetException(new InvalidOperationException(args.Error));
            var cursor = CreateCursorCapture(request, recordingSource);
            _cursorCapture = cursor;
            // Cursor samples are taken only while the session is active. firstFrame is set in
            // finally so that a throwing cursor read still releases the start that waits for the
            // first frame.
            recorder.OnFrameRecorded += (_, _) =>
            {
                try
                {
                    if (!_stopping && !_disposed)
                    {
                        cursor.RecordFrame();
                    }
                }
                finally
                {
                    firstFrame.TrySetResult();
                }
            };
            // The target is checked before recording and again after the first frame, because a
            // window can close or displays can change during the wait. Either failure throws
            // RecordingCaptureTargetChangedException, and the cleanup then deletes the folder.
            VerifyCaptureTarget(request);
            recorder.Record(_videoPath);
            // Returns when the first frame arrives. The completion task is also passed in, and the
            // HEVC flag tells the wait which encoder is in use.
            await NativeRecordingQuality.WaitForFirstFrameAsync(
                firstFrame.Task, completion.Task,
                videoQuality?.UsesHevc == true, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            VerifyCaptureTarget(request);
            // Time zero of the clock is the first video frame, so step and key times line up with
            // the video.
            _elapsed.Restart();
            var cameraRecording = _cameraRecording;
            if (cameraRecording is not null)
            {
                // For example, if camera start begins 0.2 s after the clock restart, the camera
                // track is later placed 0.2 s into the screen video.
                _cameraDelay = _elapsed.Elapsed;
                try
                {
                    await cameraRecording.StartAsync(cancellationToken);
                }
                catch (Exception error) when (!(error is OperationCanceledException))
                {
                    throw new RecordingCameraStartException(error);
                }
                // If screen recording ended while the camera was starting, awaiting the completion
                // rethrows its failure. A normal completion is still treated as a failed start.
                if (completion.Task.IsCompleted)
                {
                    await completion.Task;
                    throw new InvalidOperationException(
                        "Screen recording ended while the camera was starting.");
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
            if (cloudPlanning is not null)
            {
                // Live planning is started before the monitors so that the first steps can already
                // be scheduled.
                StartLivePlanning(sessionID, cloudPlanning, cancellationToken);
            }
            // Both monitors read the same clock and report through RecordInteractionAsync. The
            // keyboard monitor also feeds NoteActivity on the mouse monitor and gets a hint
            // callback only when ShowsKeystrokes is on.
            _interactionMonitor = new MouseInteractionMonitor();
            _interactionMonitor.Start(excludedWindow,
                () => _elapsed.Elapsed.TotalSeconds,
                interaction => RecordInteractionAsync(interaction, stepText, request));
            _keyboardInteractionMonitor = new KeyboardInteractionMonitor();
            _keyboardInteractionMonitor.Start(
                excludedWindow, () => _elapsed.Elapsed.TotalSeconds,
                interaction => RecordInteractionAsync(interaction, stepText, request),
                _interactionMonitor.NoteActivity, request.Options.MergesTyping,
                request.Options.ShowsKeystrokes
                    ? hint => PresentKeyHint(sessionID, request, hint)
                    : null,
                isCaptureControlKey);
            // The manual-capture context is set last, so manual capture works only after a start
            // has fully succeeded.
            _manualCaptureContext = (request, stepText);
            var startResult = new RecordingStartResult(
                sessionID, projectDirectory, storageDecision, completion.Task)
            {
                ReducedSize = videoQuality is { Reduced: true } quality ? quality.Size : null
            };
            return startResult;
        }
        catch (Exception error)
        {
            // _stopping is set first so the frame callback and screenshot requests back off during
            // cleanup.
            _stopping = true;
            _elapsed.Reset();
            try
            {
                lock (_nativeRecorderGate)
                {
                    // A recorder whose completion has already fired is not stopped again.
                    if (!completion.Task.IsCompleted)
                    {
                        _recorder?.Stop();
                    }
                }
            }
            catch (Exception recorderError)
            {
                Trace.TraceWarning("Could not stop the failed recorder: {0}",
                    recorderError.Message);
            }
            try
            {
                // Monitor and camera cleanup errors are only logged, so the remaining cleanup
                // still runs and the original error is the one rethrown.
                await StopInteractionMonitorsAsync();
            }
            catch (Exception stopError)
            {
                Trace.TraceWarning("Could not stop the failed capture input monitors: {0}",
                    stopError.Message);
            }
            finally
            {
                var cameraToFinalize = _cameraRecording;
                if (cameraToFinalize is not null)
                {
                    try
                    {
                        // CancellationToken.None keeps a cancelled start from skipping camera
                        // finalization.
                        await cameraToFinalize.FinalizeAsync(CancellationToken.None);
                    }
                    catch (Exception cameraError)
                    {
                        Trace.TraceWarning("Could not finalize the failed camera recording: {0}",
                            cameraError.Message);
                    }
                }
                // ReleaseRecorder also clears _stopping and _paused, leaving the instance ready
                // for another start.
                ReleaseRecorder();
                // Reading Exception marks a faulted completion as observed, so it is not reported
                // as an unobserved task exception.
                _ = completion.Task.Exception;
                // The folder is kept once a frame has been recorded, unless the target changed.
                // For example, a camera start failure after the first frame leaves the partial
                // recording in place.
                if (!firstFrame.Task.IsCompletedSuccessfully ||
                    error is RecordingCaptureTargetChangedException)
                {
                    DeleteFailedStartDirectory(projectDirectory);
                }
                _manifest = null;
                _projectDirectory = null;
                _videoPath = null;
            }
            // Rethrows the original error; StartAsync depends on its type to choose the H.264
            // retry.
            throw;
        }
    }

    /// <summary>
    /// Removes the folder on a best-effort basis; IO and access errors only log a warning.
    /// </summary>
    private static void DeleteFailedStartDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning("Could not remove the incomplete capture folder: {0}", error.Message);
        }
    }

    /// <summary>
    /// Maps the target kind to a native source; an unknown kind throws.
    /// </summary>
    private static RecordingSourceBase CreateRecordingSource(
        RecordingRequest request) => request.Kind switch
        {
            RecordingSourceKind.PrimaryDisplay => CreatePrimaryDisplaySource(request),
            RecordingSourceKind.Window => CreateWindowSource(request),
            RecordingSourceKind.Region => CreateRegionSource(request),
            _ => throw new ArgumentOutOfRangeException(nameof(request))
        };
    /// <summary>
    /// Uses the same size-to-bitrate path as a start without the H.264 fallback.
    /// </summary>
    internal static int VideoBitrateForTarget(RecordingRequest request) =>
        VideoBitrateForOutput(QualityForTarget(request));

    /// <summary>
    /// A known output size gives a bitrate from RecordingStoragePolicy; a null output gives 8 Mbps.
    /// </summary>
    private static int VideoBitrateForOutput(RecordingCaptureOutput? output) =>
        output is { } value
            ? RecordingStoragePolicy.VideoBitrateForFrame(value.Size.Width, value.Size.Height) : 8_000_000;

    /// <summary>
    /// A primary-display target uses the confirmed display, or the current primary display when
    /// none is confirmed. A window target uses its visible bounds, and every other case uses
    /// request.Region. A null size gives a null output.
    /// </summary>
    private static RecordingCaptureOutput? QualityForTarget(
        RecordingRequest request, bool h264Fallback = false)
    {
        if (request.Kind == RecordingSourceKind.PrimaryDisplay &&
            (request.ConfirmedDisplay ?? ReadPrimaryDisplay()) is { } display)
        {
            var bounds = display.Bounds;
            return RecordingCaptureOutput.Resolve(
                bounds.Width, bounds.Height, h264Fallback);
        }
        var sourceSize = request.Kind == RecordingSourceKind.Window
            ? WindowCaptureProtection.ReadVisibleBounds(
                request.WindowHandle, request.WindowIdentity)
            : request.Region;
        return sourceSize is { } size
            ? RecordingCaptureOutput.Resolve(size.Width, size.Height, h264Fallback)
            : null;
    }

    /// <summary>
    /// VerifyCaptureTarget fails for a primary-display request without ConfirmedDisplay, so the
    /// null-forgiving access below is reached only with a confirmed display.
    /// </summary>
    private static DisplayRecordingSource CreatePrimaryDisplaySource(
        RecordingRequest request)
    {
        VerifyCaptureTarget(request);
        return new DisplayRecordingSource(request.ConfirmedDisplay!.DeviceName)
        {
            IsCursorCaptureEnabled = !request.Options.EditableCursor
        };
    }

    /// <summary>
    /// The window is checked for availability and identity before it is captured.
    /// </summary>
    private static WindowRecordingSource CreateWindowSource(RecordingRequest request)
    {
        VerifyCaptureTarget(request);
        return new WindowRecordingSource(request.WindowHandle)
        {
            IsCursorCaptureEnabled = !request.Options.EditableCursor
        };
    }

    /// <summary>
    /// Requests that are already confirmed, and window requests, are only verified. A primary
    /// display request pins the current primary display, and a region request pins the display its
    /// region resolves to. A null result throws RecordingCaptureTargetChangedException.
    /// </summary>
    internal static RecordingRequest ConfirmDisplayTarget(RecordingRequest request)
    {
        if (request.ConfirmedDisplay is not null || request.Kind == RecordingSourceKind.Window)
        {
            VerifyCaptureTarget(request);
            return request;
        }
        var display = request.Kind == RecordingSourceKind.PrimaryDisplay
            ? ReadPrimaryDisplay()
            : TryResolveRegion(request.Region!.Value)?.Display;
        return request.WithConfirmedDisplay(display ??
            throw new RecordingCaptureTargetChangedException());
    }

    /// <summary>
    /// A window must still be available with the same identity. A primary display must match the
    /// current primary display. A region must still resolve on its confirmed display. Anything else
    /// throws RecordingCaptureTargetChangedException.
    /// </summary>
    internal static void VerifyCaptureTarget(RecordingRequest request)
    {
        var valid = request.Kind switch
        {
            RecordingSourceKind.Window => WindowCaptureProtection.IsWindowAvailable(
                request.WindowHandle, request.WindowIdentity),
            RecordingSourceKind.PrimaryDisplay => request.ConfirmedDisplay
                ?.Matches(ReadPrimaryDisplay()) == true,
            RecordingSourceKind.Region => TryResolveRegion(
                request.Region!.Value, request.ConfirmedDisplay) is not null,
            _ => false
        };
        if (!valid)
        {
            throw new RecordingCaptureTargetChangedException();
        }
    }

    /// <summary>
    /// Converts the region into display-local coordinates for SourceRect. Unlike TryResolveRegion,
    /// a failed resolve throws out of this method.
    /// </summary>
    private static DisplayRecordingSource CreateRegionSource(
        RecordingRequest request)
    {
        var resolved = RecordingRegionGeometry.Resolve(
            request.Region!.Value, ReadConnectedDisplays(), request.ConfirmedDisplay);
        return new DisplayRecordingSource(resolved.Display.DeviceName)
        {
            SourceRect = new ScreenRect(
                resolved.LocalRegion.X, resolved.LocalRegion.Y,
                resolved.LocalRegion.Width, resolved.LocalRegion.Height),
            IsCursorCaptureEnabled = !request.Options.EditableCursor
        };
    }

    /// <summary>
    /// For windows, the frame is the current visible bounds, but only while their size equals the
    /// first size read. For example, if the window starts at 800×600 and is resized to 1024×768,
    /// the frame is null; it returns once the window is back at 800×600. The pointer is read
    /// relative to the window handle.
    /// </summary>
    private static RecordingCursorCapture CreateCursorCapture(
        RecordingRequest request, RecordingSourceBase source)
    {
        if (request.Kind == RecordingSourceKind.Window)
        {
            LogicalRect? initial = null;
            return new RecordingCursorCapture(
                () =>
                {
                    var current = WindowCaptureProtection.ReadVisibleBounds(
                        request.WindowHandle, request.WindowIdentity);
                    // Keeps the first non-null reading; while readings are null, later calls keep
                    // trying.
                    initial ??= current;
                    return initial is { } first && current is { } now &&
                           first.Width == now.Width && first.Height == now.Height
                        ? now
                        : null;
                },
                () => RecordingCursorCapture.ReadPhysicalPointer(request.WindowHandle),
                Stopwatch.GetTimestamp);
        }
        // The display is matched by device name, ignoring case. For a region the frame is the
        // fixed region itself, otherwise the matched display's bounds.
        var display = ReadConnectedDisplays().FirstOrDefault(screen =>
            source is DisplayRecordingSource selected &&
            string.Equals(screen.DeviceName, selected.DeviceName,
                StringComparison.OrdinalIgnoreCase));
        var frame = request.Region ?? display?.Bounds;
        return new RecordingCursorCapture(
            () => frame,
            () => RecordingCursorCapture.ReadPhysicalPointer(nint.Zero),
            Stopwatch.GetTimestamp);
    }

    /// <summary>
    /// Returns false both when the region does not resolve and when resolving throws
    /// RecordingCaptureTargetChangedException.
    /// </summary>
    public static bool IsRegionAvailable(
        LogicalRect region, RecordingDisplay? confirmed = null)
    {
        try
        {
            return TryResolveRegion(region, confirmed) is not null;
        }
        catch (RecordingCaptureTargetChangedException)
        {
            return false;
        }
    }

    /// <summary>
    /// Turns ArgumentOutOfRangeException from the geometry resolver into null.
    /// </summary>
    private static ResolvedRecordingRegion? TryResolveRegion(
        LogicalRect region, RecordingDisplay? confirmed = null)
    {
        try
        {
            return RecordingRegionGeometry.Resolve(
                region, ReadConnectedDisplays(), confirmed);
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    private static RecordingDisplay? ReadPrimaryDisplay() =>
        System.Windows.Forms.Screen.PrimaryScreen is { } screen
            ? ReadDisplay(screen) : null;

    /// <summary>
    /// The sequence is lazy, so screens are re-read each time it is enumerated.
    /// </summary>
    internal static IEnumerable<RecordingDisplay> ReadConnectedDisplays() =>
        System.Windows.Forms.Screen.AllScreens.Select(ReadDisplay);

    /// <summary>
    /// Copies the WinForms screen bounds into a LogicalRect tagged with the device name.
    /// </summary>
    private static RecordingDisplay ReadDisplay(System.Windows.Forms.Screen screen) =>
        new(screen.DeviceName,
            new LogicalRect(screen.Bounds.X, screen.Bounds.Y,
                screen.Bounds.Width, screen.Bounds.Height));

    private static CaptureTarget ManifestTarget(RecordingSourceKind kind) => kind switch
    {
        RecordingSourceKind.PrimaryDisplay => CaptureTarget.Display,
        RecordingSourceKind.Window => CaptureTarget.Window,
        RecordingSourceKind.Region => CaptureTarget.Region,
        _ => throw new ArgumentOutOfRangeException(nameof(kind))
    };

    /// <summary>
    /// The prepared camera is kept only if the instance was not disposed and the token was not
    /// cancelled during the await. Every failure except cancellation, including the
    /// ObjectDisposedException thrown here, becomes RecordingCameraStartException.
    /// </summary>
    private async Task PrepareCameraAsync(
        string directory, string deviceID, CancellationToken cancellationToken)
    {
        try
        {
            var recording = await WindowsCameraRecording.PrepareAsync(
                directory, deviceID, cancellationToken);
            // An explicit disposal during asynchronous preparation must not leave
            // a running media session attached to an invisible reservation.
            if (_disposed || cancellationToken.IsCancellationRequested)
            {
                recording.Dispose();
                cancellationToken.ThrowIfCancellationRequested();
                throw new ObjectDisposedException(nameof(WindowsVideoRecorder));
            }
            _cameraRecording = recording;
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            throw new RecordingCameraStartException(error);
        }
    }

    /// <summary>
    /// Returns false without changing anything when there is no recorder, the state is already as
    /// requested, the session is stopping or disposed, or completion is null or done. Pausing stops
    /// the screen first and then the camera. Resuming starts the camera first and then the screen.
    /// If the screen resume throws, the camera is paused again so both stay paused.
    /// </summary>
    public async Task<bool> SetPausedAsync(
        bool paused, CancellationToken cancellationToken = default)
    {
        await _captureTransitionGate.WaitAsync(cancellationToken);
        try
        {
            if (_recorder is null || _paused == paused || _stopping || _disposed ||
                _completion?.Task.IsCompleted != false)
            {
                return false;
            }
            // An interrupted camera is left alone, and screen pause still works without it.
            var camera = CameraInterrupted ? null : _cameraRecording;
            if (paused)
            {
                PauseScreen();
                if (camera is not null)
                    await UpdateCameraPauseAsync(
                        camera, true, cancellationToken);
                return !_disposed;
            }
            if (camera is not null)
                await UpdateCameraPauseAsync(camera, false, cancellationToken);
            // Rechecked after awaiting the camera, because the recording may have completed or
            // been disposed in the meantime.
            if (_disposed || _completion?.Task.IsCompleted != false)
            {
                return false;
            }
            try
            {
                ResumeScreen();
                return true;
            }
            catch
            {
                if (camera is not null && !CameraInterrupted && !_disposed)
                    await UpdateCameraPauseAsync(camera, true, CancellationToken.None);
                throw;
            }
        }
        finally
        {
            _captureTransitionGate.Release();
        }
    }

    /// <summary>
    /// Caps each camera state change at 4 seconds. A media error, or that timeout without caller
    /// cancellation, marks the camera as interrupted instead of failing the pause. Cancellation by
    /// the caller propagates.
    /// </summary>
    private async Task UpdateCameraPauseAsync(
        WindowsCameraRecording camera, bool paused, CancellationToken cancellationToken)
    {
        using var transition = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        transition.CancelAfter(TimeSpan.FromSeconds(4));
        Task? operation = null;
        try
        {
            operation = camera.SetPausedAsync(paused, transition.Token);
            await operation.WaitAsync(transition.Token);
        }
        catch (Exception error) when (RecordingFinalization.IsMediaError(error) ||
            error is OperationCanceledException && !cancellationToken.IsCancellationRequested)
        {
            Trace.TraceWarning("The optional camera could not change recording state: {0}", error.Message);
            // An operation still running is abandoned: its later fault is observed through the
            // continuation, the camera is disposed, and the finalization result is false. A
            // finished operation instead gets a finalization bounded to 5 seconds.
            if (operation is not null && !operation.IsCompleted)
            {
                _ = operation.ContinueWith(task => _ = task.Exception, CancellationToken.None,
                    TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled |
                    TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
                camera.Dispose();
                _interruptedCameraFinalization = Task.FromResult(false);
            }
            else
            {
                _interruptedCameraFinalization = FinalizeInterruptedCameraAsync(camera);
            }
        }
    }

    /// <summary>
    /// Returns false when the 5-second timeout expires; any other exception propagates to whoever
    /// awaits the task.
    /// </summary>
    private static async Task<bool> FinalizeInterruptedCameraAsync(WindowsCameraRecording camera)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        try { return await camera.FinalizeAsync(timeout.Token); }
        catch (OperationCanceledException) when (timeout.IsCancellationRequested) { return false; }
    }

    /// <summary>
    /// Monitors are paused before the native pause so no interaction is recorded during a pause,
    /// and they are resumed if the native pause throws. After that the clock and cursor stop.
    /// </summary>
    private void PauseScreen()
    {
        if (_recorder is null || _paused)
        {
            return;
        }
        _interactionMonitor?.Pause();
        _keyboardInteractionMonitor?.Pause();
        try
        {
            lock (_nativeRecorderGate)
            {
                _recorder.Pause();
            }
        }
        catch
        {
            _interactionMonitor?.Resume();
            _keyboardInteractionMonitor?.Resume();
            throw;
        }
        _elapsed.Stop();
        _cursorCapture?.Pause();
        _paused = true;
        lock (_stepEditRequestGate)
        {
            // Adds an empty-label marker so the last key label does not appear to continue across
            // the pause. For example, [(1.2 s, "Ctrl+C")] gains (pause time, ""). A marker is
            // never added twice in a row.
            var count = _recordedKeys.Count;
            if (count > 0 && count < 100_000 &&
                _recordedKeys[^1].Label.Length > 0)
            {
                _recordedKeys.Add(new(_elapsed.Elapsed, string.Empty));
            }
        }
    }

    /// <summary>
    /// If the native resume throws, nothing else changes and the session stays paused. The clock,
    /// cursor and monitors restart only after the native resume succeeds.
    /// </summary>
    private void ResumeScreen()
    {
        if (_recorder is null || !_paused)
        {
            return;
        }
        lock (_nativeRecorderGate)
        {
            _recorder.Resume();
        }
        _elapsed.Start();
        _cursorCapture?.Resume();
        _interactionMonitor?.Resume();
        _keyboardInteractionMonitor?.Resume();
        _paused = false;
    }

    /// <summary>
    /// The undo time is taken when the request arrives, not when the queued edit runs.
    /// </summary>
    public Task UndoLastStepAsync(Guid sessionID, CancellationToken cancellationToken = default)
    {
        return QueueStepEdit(sessionID,
            () => UndoLastStepCoreAsync(sessionID, DateTimeOffset.UtcNow, cancellationToken));
    }

    public Task RestoreStepAsync(Guid sessionID, Guid stepID, string? reason,
        CancellationToken cancellationToken = default)
    {
        return QueueStepEdit(sessionID,
            () => EditDraftStepsAsync(sessionID,
                steps => RecordingDraftEdits.RestoreStep(steps, stepID, reason),
                cancellationToken));
    }

    /// <summary>
    /// Returns a completed task, dropping the request, when no session is active, the Id does not
    /// match, or an edit is still pending. Requests are not queued behind each other. The edit
    /// delegate is invoked under _stepEditRequestGate, so its synchronous part runs under that
    /// lock.
    /// </summary>
    private Task QueueStepEdit(Guid sessionID, Func<Task> edit)
    {
        lock (_stepEditRequestGate)
        {
            if (_recorder is null || _stopping || _completion?.Task.IsCompleted != false ||
                _manifest?.Id != sessionID || !_pendingStepEdit.IsCompleted)
            {
                return Task.CompletedTask;
            }
            return _pendingStepEdit = edit();
        }
    }

    /// <summary>
    /// Holds the transition gate so manual capture cannot overlap pause or stop. Returns null when
    /// the edit is dropped, the session is paused, or there is no manual-capture context.
    /// </summary>
    public async Task<CaptureStep?> CaptureManualStepAsync(
        Guid sessionID, CancellationToken cancellationToken = default)
    {
        await _captureTransitionGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            CaptureStep? saved = null;
            await QueueStepEdit(sessionID, async () =>
            {
                if (_paused || _manualCaptureContext is not { } context) return;
                // Times are taken before the keyboard flush so the step reflects the moment of the
                // request. Pending typing is flushed first so it is recorded before the manual
                // step.
                var requestedAt = DateTimeOffset.UtcNow;
                var recordingTime = _elapsed.Elapsed.TotalSeconds;
                await _keyboardInteractionMonitor!.FlushAsync()
                    .WaitAsync(cancellationToken).ConfigureAwait(false);
                // The focused element is inspected on the thread pool. Point is cleared, so the
                // screenshot check accepts the whole captured frame for this ManualCapture step.
                var interaction = await Task.Run(() => KeyboardInteractionMonitor.InspectFocused(
                    ActionKind.ManualCapture, requestedAt, recordingTime) with
                {
                    Point = null
                }, cancellationToken).ConfigureAwait(false);
                saved = await RecordInteractionAsync(
                    interaction, context.StepText, context.Request,
                    sessionID, cancellationToken).ConfigureAwait(false);
            }).ConfigureAwait(false);
            return saved;
        }
        finally
        {
            _captureTransitionGate.Release();
        }
    }

    /// <summary>
    /// Both monitors are flushed first so interactions already in progress become steps before the
    /// last step is removed. A removal also cancels pending cloud planning, resets the dwell state
    /// and deletes the removed step's own screenshot.
    /// </summary>
    private async Task UndoLastStepCoreAsync(
        Guid sessionID, DateTimeOffset requestedAt, CancellationToken cancellationToken)
    {
        await Task.WhenAll(
            _interactionMonitor?.FlushAsync() ?? Task.CompletedTask,
            _keyboardInteractionMonitor?.FlushAsync() ?? Task.CompletedTask)
            .WaitAsync(cancellationToken).ConfigureAwait(false);
        CaptureStep? removed = null;
        await EditDraftStepsAsync(sessionID, steps =>
        {
            return (removed = RecordingDraftEdits.RemoveLastStep(steps, requestedAt)) is not null;
        }, cancellationToken, cancelPendingPlan: true).ConfigureAwait(false);
        if (removed is not null && _projectDirectory is { } projectDirectory)
        {
            _interactionMonitor?.ResetDwell();
            RecordingStepScreenshots.DeleteOwnedFile(
                projectDirectory, removed.Id, removed.ScreenshotFile);
        }
    }

    /// <summary>
    /// Edits a copy of the steps; an edit that returns false saves nothing. The file is written
    /// before _manifest is replaced, so memory is never ahead of disk, and subscribers are notified
    /// only after the save.
    /// </summary>
    private async Task EditDraftStepsAsync(
        Guid sessionID, Func<List<CaptureStep>, bool> edit,
        CancellationToken cancellationToken, bool cancelPendingPlan = false)
    {
        await _manifestWriteGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (_disposed || _recorder is null ||
                _manifest is not { IsFinished: false } manifest || manifest.Id != sessionID)
            {
                return;
            }
            // A copy, so a failed or refused edit leaves the current manifest's list untouched.
            var steps = new List<CaptureStep>(manifest.Steps);
            if (!edit(steps)) return;
            var updated = manifest with { UpdatedAt = DateTimeOffset.UtcNow, Steps = steps };
            await SaveManifestAsync(updated, cancellationToken).ConfigureAwait(false);
            _manifest = updated;
            if (cancelPendingPlan &&
                Volatile.Read(in _livePlanning) is { } owner &&
                owner.SessionId == sessionID)
            {
                owner.Planner.CancelPending();
            }
            PublishStepUpdate(updated);
        }
        finally
        {
            _manifestWriteGate.Release();
        }
    }

    /// <summary>
    /// Stop runs under the same gate as start and pause, so it never overlaps them.
    /// </summary>
    public async Task<RecordingStopResult> StopAsync(
        CancellationToken cancellationToken = default)
    {
        await _captureTransitionGate.WaitAsync(cancellationToken);
        try
        {
            return await StopCoreAsync(cancellationToken);
        }
        finally
        {
            _captureTransitionGate.Release();
        }
    }

    /// <summary>
    /// Refuses to finish a session that has neither a playable video nor any step. The duration
    /// comes from the video; the elapsed time is passed only when the video was not recovered after
    /// a stop error, and null otherwise.
    /// </summary>
    private async Task<SessionManifest> SaveFinishedRecordingManifestAsync(
        FinalizedRecordingFile? video, TimeSpan elapsed, Exception? videoError,
        CancellationToken token)
    {
        await _manifestWriteGate.WaitAsync(token);
        try
        {
            var manifest = _manifest ?? throw new InvalidOperationException(
                "The recording manifest is unavailable.");
            if (video is null && manifest.Steps.Count == 0)
            {
                throw new IOException("No playable video or captured steps are available.", videoError);
            }
            manifest = manifest with
            {
                UpdatedAt = DateTimeOffset.UtcNow,
                RecordingDuration = video?.DurationForManifest(
                    manifest, video.RecoveredAfterStopError ? null : elapsed.TotalSeconds),
                IsFinished = true
            };
            await SaveManifestAsync(manifest, token);
            _manifest = manifest;
            return manifest;
        }
        finally
        {
            _manifestWriteGate.Release();
        }
    }

    /// <summary>
    /// A null camera task gives false. Media errors give false with a warning, and other exceptions
    /// propagate.
    /// </summary>
    private static async Task<bool> FinishOptionalCameraAsync(Task<bool>? camera)
    {
        try
        {
            return camera is not null && await camera.ConfigureAwait(false);
        }
        catch (Exception error) when (RecordingFinalization.IsMediaError(error))
        {
            Trace.TraceWarning("Could not finalize the optional camera track ({0}).", error.GetType().Name);
            return false;
        }
    }

    /// <summary>
    /// Skips the camera when it was not finalized or when it started at or after the end of the
    /// screen video. For example, a 3 s delay with a 2 s video returns null. After a successful
    /// append the separate camera file is deleted; a failed delete only logs a warning.
    /// </summary>
    private static async Task<ProjectFileFingerprint?> SaveCameraTrackAsync(
        string screenPath, string cameraPath, bool finalized, TimeSpan cameraDelay,
        TimeSpan duration, ProjectFileFingerprint fingerprint,
        CancellationToken cancellationToken)
    {
        if (!finalized || cameraDelay >= duration) return null;
        ProjectFileFingerprint recorded;
        try
        {
            var combinedFingerprint = await CameraRecordingMuxer.AppendConfirmedAsync(
                screenPath, cameraPath, cameraDelay, duration, fingerprint,
                cancellationToken);
            if (combinedFingerprint is null) return null;
            recorded = combinedFingerprint;
        }
        catch (Exception error) when (error is IOException or InvalidDataException or
            UnauthorizedAccessException or OverflowException or NotSupportedException)
        {
            Trace.TraceWarning("Could not attach the independent camera track: {0}", error.Message);
            return null;
        }
        try { File.Delete(cameraPath); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning("Could not remove the combined camera source: {0}", error.Message);
        }
        return recorded;
    }

    /// <summary>
    /// Used to wait for an edit without rethrowing its failure.
    /// </summary>
    private static async Task WaitForStepEditCompletionAsync(Task edit)
    {
        try
        {
            await edit.ConfigureAwait(false);
        }
        catch
        {
            // The edit's own caller observes and reports its specific failure.
        }
    }

    /// <summary>
    /// Secure input is tagged with the Subrole "IsPassword", and ancestry labels are copied into a
    /// new collection.
    /// </summary>
    private static ActionTarget ToActionTarget(ObservedInteraction interaction,
                                               CaptureStepText text) => new()
    {
        Label = text.TargetLabel(interaction),
        Role = interaction.Role,
        RoleDescription = interaction.RoleDescription,
        Identifier = interaction.Identifier,
        Subrole = interaction.IsSecureInput ? "IsPassword" : null,
        Help = interaction.Help,
        IsEnabled = interaction.IsEnabled,
        IsSelected = interaction.ControlReading?.IsSelected,
        IsExpanded = interaction.ControlReading?.IsExpanded,
        AncestryLabels = [.. interaction.AncestryLabels],
        AppName = interaction.AppName,
        WindowTitle = interaction.WindowTitle,
        ElementFrame = interaction.ElementFrame
    };

    /// <summary>
    /// Null means the step is saved without a screenshot. A step with a point is dropped when the
    /// point lies outside the frame. A step without a point is dropped for display and region
    /// targets unless it is a manual capture. For a window target, a step without a point is
    /// allowed.
    /// </summary>
    private RecordingStepScreenshot? TryCaptureStepScreenshot(
        string directory, Guid stepID, RecordingRequest request, ObservedInteraction interaction)
    {
        // Never let a screenshot request queue behind Stop's native teardown.
        if (_stopping || interaction.IsSecureInput || interaction.SuppressScreenshot)
        {
            return null;
        }
        try
        {
            if (ReadScreenshotFrame(request) is not { } frame)
            {
                return null;
            }
            var outsideFrame = interaction.Point is { } point
                ? !RecordingStepScreenshots.ContainsPoint(frame, point)
                : request.Kind != RecordingSourceKind.Window &&
                  interaction.Kind != ActionKind.ManualCapture;
            if (outsideFrame)
            {
                return null;
            }
            return RecordingStepScreenshots.TrySave(
                directory, stepID, frame, path =>
                {
                    // The checks and TakeSnapshot run under the native recorder lock, so Stop or
                    // Dispose cannot release the recorder in between.
                    lock (_nativeRecorderGate)
                    {
                        if (_disposed || _stopping || _completion?.Task.IsCompleted != false)
                        {
                            return false;
                        }
                        var recorder = _recorder;
                        if (recorder?.Status != RecorderStatus.Recording)
                        {
                            return false;
                        }
                        // Display capture is relative to candidates resolved before this blocking
                        // request. Refuse a capture whose geometry changed before or during PNG IO.
                        return ReadScreenshotFrame(request) == frame &&
                               recorder.TakeSnapshot(path) &&
                               ReadScreenshotFrame(request) == frame;
                    }
                });
        }
        catch (Exception error)
        {
            Trace.TraceWarning("Could not resolve the recording step screenshot bounds: {0}",
                error.Message);
            return null;
        }
    }

    /// <summary>
    /// For window targets, the hint must come from the recorded window, and that window must still
    /// be available. For other targets, the hint's window must intersect the captured frame. The
    /// event is raised outside the lock.
    /// </summary>
    private void PresentKeyHint(Guid sessionID, RecordingRequest request, RecordingKeyHint hint)
    {
        if (!IsKeyHintCurrent(hint))
        {
            return;
        }
        if (request.Kind == RecordingSourceKind.Window)
        {
            if (request.WindowHandle != hint.Window ||
                !WindowCaptureProtection.IsWindowAvailable(
                    request.WindowHandle, request.WindowIdentity))
                return;
        }
        else if (ReadScreenshotFrame(request) is not { } captured ||
                 WindowCaptureProtection.ReadVisibleBounds(hint.Window, hint.Identity)
                     is not { } window || !RecordingKeyHint.Intersects(captured, window))
            return;
        // Check that the hint is still current under this lock before persisting it.
        lock (_stepEditRequestGate)
        {
            if (_manifest?.Id != sessionID || !IsKeyHintCurrent(hint))
            {
                return;
            }
            // Only the label and video time are kept, and storage stops at 100,000 entries.
            if (_recordedKeys.Count < 100_000)
            {
                _recordedKeys.Add(new(hint.VideoTime, hint.Label));
            }
        }
        KeyHintCaptured?.Invoke(sessionID, hint);
    }

    // A window target that is not in the foreground may be covered by another window.
    // Return null so no screenshot shows another window's pixels; the step is still recorded.
    private static LogicalRect? ReadScreenshotFrame(RecordingRequest request)
    {
        switch (request.Kind)
        {
            case RecordingSourceKind.PrimaryDisplay:
                // Reads the current primary screen rather than the confirmed display, so a change
                // of primary display alters the frame, and the before/after comparison then
                // refuses the snapshot.
                if (System.Windows.Forms.Screen.PrimaryScreen?.Bounds is { } bounds)
                    return new((double)bounds.X, bounds.Y, bounds.Width, bounds.Height);
                break;
            case RecordingSourceKind.Region:
                // The region is returned as requested, in desktop coordinates.
                return request.Region;
            case RecordingSourceKind.Window:
                if (WindowCaptureProtection.IsForegroundWindow(request.WindowHandle))
                    return WindowCaptureProtection.ReadVisibleBounds(
                        request.WindowHandle, request.WindowIdentity);
                break;
        }
        return null;
    }
    /// <summary>
    /// Builds the step update that ReadDraft and StepsChanged hand out: Id, name and a read-only
    /// view of the steps.
    /// </summary>
    private static RecordingStepUpdate Snapshot(SessionManifest manifest) => new(
        manifest.Id, manifest.Name, manifest.Steps.AsReadOnly());

    /// <summary>
    /// Subscriber exceptions are swallowed, because the manifest is already saved and a failing
    /// handler must not fail the edit that saved it.
    /// </summary>
    private void PublishStepUpdate(SessionManifest manifest)
    {
        try
        {
            StepsChanged?.Invoke(Snapshot(manifest));
        }
        catch
        {
        }
    }

    /// <summary>
    /// Always stops the current owner for this session first. Null options only disable planning.
    /// Otherwise a new owner is created and scheduled with the current draft inside the manifest
    /// gate.
    /// </summary>
    public async Task UpdateLivePlanningAsync(
        Guid sessionId, RecordingCloudPlanningOptions? options, CancellationToken token)
    {
        // Disable and release stale ownership first. The scoped CAS means an older owner
        // cannot clear a later Recording's ownership.
        StopLivePlanning(sessionId);
        NotifyCloudPlanningState(sessionId);
        if (options is null) return;
        // Owner identity and its local baseline come from one coherent snapshot.
        await _manifestWriteGate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            if (_stopping || _disposed || _recorder is null || _manifest is not {
                IsFinished: false } draft || draft.Id != sessionId) return;
            StartLivePlanning(sessionId, options, token);
            ScheduleLivePlanning(draft);
            NotifyCloudPlanningState(sessionId);
        }
        finally
        {
            _manifestWriteGate.Release();
        }
    }

    /// <summary>
    /// Binds the planner configuration to the project folder. StateChanged is forwarded only while
    /// this planner is still the owner, and Exchange disposes whichever owner it replaces.
    /// </summary>
    private void StartLivePlanning(
        Guid sessionId, RecordingCloudPlanningOptions options, CancellationToken lifetime)
    {
        LiveCloudDocumentPlanner planner;
        lock (_stepEditRequestGate)
        {
            if (_stopping || _disposed || _projectDirectory is not { } projectDirectory)
                return;
            options = options with
            { Configuration = options.ConfigurationForProject(projectDirectory) };
            planner = new(sessionId, ApplyLivePlanAsync, options.Planner);
            planner.StateChanged += () =>
            {
                if (ReferenceEquals(Volatile.Read(in _livePlanning)?.Planner, planner))
                    NotifyCloudPlanningState(sessionId);
            };
            if (Interlocked.Exchange(ref _livePlanning,
                    new(sessionId, planner, options, lifetime)) is { } previous)
                previous.Planner.Dispose();
        }
    }
    /// <summary>
    /// Schedules only when the current owner belongs to the draft's session.
    /// </summary>
    private void ScheduleLivePlanning(SessionManifest draft)
    {
        if (_stopping) return;
        if (Volatile.Read(in _livePlanning) is
            { SessionId: var ownedSession } owner && ownedSession == draft.Id)
            owner.Planner.ScheduleAsync(draft, owner.Options.Configuration,
                owner.Options.Preferences, owner.Lifetime);
    }

    /// <summary>
    /// Merges the proposal into the current draft relative to the baseline it was computed from. It
    /// saves only when the merge changed something and the stale-source set is unchanged at publish
    /// time. It returns true when the result is consumed, that is, when nothing is stale or a
    /// change was adopted. For example, with stale sources {A} and no change, it returns false and
    /// the result stays pending.
    /// </summary>
    private async Task<bool> ApplyLivePlanAsync(
        SessionManifest baseline, CloudPlanningResult proposal, CancellationToken token)
    {
        await _manifestWriteGate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            if (_stopping || _disposed || _manifest is not { IsFinished: false } current ||
                current.Id != baseline.Id) return false;
            token.ThrowIfCancellationRequested();
            var visualChecks = proposal.VisualSourceChecks;
            var staleSources = CloudPlanningResult.StaleVisualSources(visualChecks);
            var merged = LiveCloudDocumentPlanner.Merge(
                current, baseline, proposal.Session, staleSources);
            if (!ReferenceEquals(current, merged))
            {
                var updated = merged with { UpdatedAt = DateTimeOffset.UtcNow };
                if (!await SaveManifestAsync(updated, token,
                        () => staleSources.SetEquals(
                            CloudPlanningResult.StaleVisualSources(visualChecks)))
                        .ConfigureAwait(false)) return false;
                _manifest = updated;
                PublishStepUpdate(updated);
            }
            // A validated result is consumed even when no change is adopted, so it does not
            // stay pending.
            return staleSources.Count == 0 || !ReferenceEquals(current, merged);
        }
        finally
        {
            _manifestWriteGate.Release();
        }
    }

    private void NotifyCloudPlanningState(Guid sessionId)
    {
        try { CloudPlanningStateChanged?.Invoke(sessionId); }
        catch
        {
            // An observational UI handler must not fail its optional-planner owner.
        }
    }

    /// <summary>
    /// Clears the owner only if it is still the one that was read, and only that caller disposes
    /// it. A null sessionId stops any owner.
    /// </summary>
    private void StopLivePlanning(Guid? sessionId = null)
    {
        if (Volatile.Read(in _livePlanning) is { } owner &&
            (sessionId is not { } expected || owner.SessionId == expected) &&
            ReferenceEquals(
                Interlocked.CompareExchange(ref _livePlanning, null, owner), owner))
            owner.Planner.Dispose();
    }

    /// <summary>
    /// The fields are cleared before awaiting, so later code sees no monitor. Both monitors stop
    /// concurrently, disposal runs even when stopping throws, and WhenAll surfaces the errors.
    /// </summary>
    private async Task StopInteractionMonitorsAsync()
    {
        var monitor = _interactionMonitor;
        var keyboardMonitor = _keyboardInteractionMonitor;
        _interactionMonitor = null;
        _keyboardInteractionMonitor = null;
        var first = monitor is null
            ? Task.CompletedTask
            : StopAndDisposeMouse(monitor);
        var second = keyboardMonitor is null
            ? Task.CompletedTask
            : StopAndDisposeKeyboard(keyboardMonitor);
        await Task.WhenAll(first, second);

        static async Task StopAndDisposeMouse(MouseInteractionMonitor monitor)
        {
            try
            {
                await monitor.StopAsync();
            }
            finally
            {
                await monitor.DisposeAsync();
            }
        }

        static async Task StopAndDisposeKeyboard(KeyboardInteractionMonitor monitor)
        {
            try
            {
                await monitor.StopAsync();
            }
            finally
            {
                await monitor.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Appends one line with an ISO 8601 round-trip timestamp to app.log, and does nothing when
    /// there is no project folder.
    /// </summary>
    private async Task AppendAppLogAsync(string message)
    {
        if (_projectDirectory is null) return;
        var line = $"{DateTimeOffset.UtcNow:O} {message}{Environment.NewLine}";
        await File.AppendAllTextAsync(Path.Combine(_projectDirectory, "app.log"), line);
    }

    /// <summary>
    /// Writes session.json.tmp and then moves it over session.json, so the file is replaced whole
    /// rather than written in place. When canPublish returns false, the old file stays and the
    /// method returns false. The temporary file is removed in every case.
    /// </summary>
    private async Task<bool> SaveManifestAsync(
        SessionManifest manifest, CancellationToken cancellationToken = default,
        Func<bool>? canPublish = null)
    {
        if (_projectDirectory is null) throw new InvalidOperationException("The project directory is unavailable.");
        var destination = Path.Combine(_projectDirectory, "session.json");
        var temporary = destination + ".tmp";
        var json = JsonSerializer.Serialize(manifest, ManifestJson.Options);
        try
        {
            await File.WriteAllTextAsync(temporary, json, cancellationToken).ConfigureAwait(false);
            if (canPublish?.Invoke() is false) return false;
            cancellationToken.ThrowIfCancellationRequested();
            File.Move(temporary, destination, true);
            return true;
        }
        finally
        {
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }

    // Serialize disposal with every screenshot check/TakeSnapshot use.
    private void ReleaseNativeRecorder()
    {
        lock (_nativeRecorderGate)
        {
            var recorder = _recorder;
            // The field is cleared before Dispose, so any check that follows sees no recorder.
            _recorder = null;
            try
            {
                recorder?.Dispose();
            }
            catch (Exception error) when (RecordingFinalization.IsMediaError(error))
            {
                Trace.TraceWarning("Could not release the finished recording handle ({0}).",
                    error.GetType().Name);
            }
        }
    }

    /// <summary>
    /// Stops live planning, then resets every per-session field under the step-edit lock, releasing
    /// the native recorder and the camera. Clearing _stopping and _paused last lets a new start
    /// proceed.
    /// </summary>
    private void ReleaseRecorder()
    {
        StopLivePlanning();
        lock (_stepEditRequestGate)
        {
            _manualCaptureContext = null;
            ReleaseNativeRecorder();
            _completion = null;
            _pendingStepEdit = Task.CompletedTask;
            _recordedKeys.Clear();
            _cursorCapture = null;
            _activeCaptureOptions = RecordingCaptureOptions.Default;
            // Any optional camera device/reservation must be released even when screen
            // recording fails.
            _cameraRecording?.Dispose();
            _cameraRecording = null;
            _interruptedCameraFinalization = null;
            _cameraDelay = TimeSpan.Zero;
            _stopping = false;
            _paused = false;
        }
    }

    /// <summary>
    /// _disposed is set first so callbacks and pending awaits back off. The native recorder is then
    /// stopped under its lock, both monitors are disposed by blocking on their async disposal, and
    /// the per-session state is released.
    /// </summary>
    public void Dispose()
    {
        // Idempotent: UI cleanup may run once per close path.
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        StopLivePlanning();
        lock (_nativeRecorderGate)
        {
            try
            {
                _recorder?.Stop();
            }
            catch
            {
                // The recorder may already be stopped or the process is exiting.
            }
        }
        if (_interactionMonitor is not null)
        {
            _interactionMonitor.DisposeAsync().AsTask().GetAwaiter().GetResult();
            _interactionMonitor = null;
        }
        if (_keyboardInteractionMonitor is not null)
        {
            _keyboardInteractionMonitor.DisposeAsync().AsTask().GetAwaiter().GetResult();
            _keyboardInteractionMonitor = null;
        }
        ReleaseRecorder();
    }

    /// <summary>
    /// Ties a planner to its session, its project-bound options and the token that bounds its
    /// scheduled work.
    /// </summary>
    private sealed record LivePlanning(
        Guid SessionId, LiveCloudDocumentPlanner Planner,
        RecordingCloudPlanningOptions Options, CancellationToken Lifetime);
}
