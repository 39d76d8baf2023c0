/*
 * Pins a recording and the files that feed its export (captions file, edit sidecar, project
 * session.json and other sidecars found beside the recording) to the versions read at capture,
 * then lets an exporter verify and open them. Capture records each path's version, null when the
 * file is absent, marks which paths are edit state, and can fingerprint metadata contents up
 * front. RequireCurrent re-reads every pinned version and fingerprint and is called before and
 * after each read. ConfirmContentsAsync must finish before the OpenConfirmed methods, which open
 * streams checked against the confirmed fingerprints. OpenCapturedEditStateAsync instead opens
 * only the metadata fingerprinted at capture.
 */
using System.IO;
using System.Linq;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using System.Text.RegularExpressions;

namespace ValteVik.Windows.Project;

/// <summary>
/// One pinned recording and every file that contributes to its export.
/// Versions are read once at capture; RequireCurrent rejects any later change
/// to the recording, its captions, or its edit state. An absent file is pinned
/// as absent, so creating it afterwards also counts as a change.
/// </summary>
public sealed class RecordingExportSource
{
    /// <summary>
    /// Fingerprint the editor expects for the recording; compared with the confirmed recording
    /// contents in ConfirmContentsAsync.
    /// </summary>
    ProjectFileFingerprint? _editorRecording;
    /// <summary>
    /// When set, the recording is read through this handle and the handle's own RequireCurrent
    /// joins every check.
    /// </summary>
    OpenedRecordingFile? _openedRecording;
    /// <summary>
    /// Narration file the editor expects; its fingerprint must equal the confirmed contents of that
    /// path.
    /// </summary>
    BrowserNarrationSource? _editorNarration;
    /// <summary>
    /// Path to version read at capture, null meaning the file was absent then; keys ignore case, so
    /// paths differing only in case share one entry.
    /// </summary>
    readonly Dictionary<string, ProjectMediaVersion?> _files = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Paths counted as edit state; this set alone decides whether a file is opened as media or as
    /// edit state.
    /// </summary>
    readonly HashSet<string> _editStateFiles = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Fingerprints taken at capture by ConfirmMetadata; RequireCurrent rechecks them and
    /// ConfirmContentsAsync reuses them instead of hashing again.
    /// </summary>
    readonly Dictionary<string, ProjectFileFingerprint> _metadataContents = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Null until ConfirmContentsAsync completes; written once by CompareExchange and read through
    /// Volatile.Read.
    /// </summary>
    Dictionary<string, ProjectFileFingerprint>? _confirmedContents;

    /// <summary>A snapshot of the unedited recording at its expected version.</summary>
    public static RecordingExportSource CaptureOriginal(
        string path, ProjectFileFingerprint expectedRecording, bool captions)
    {
        // Passing the fingerprint's version as the expected recording makes Capture reject a file
        // already at another version; edited is false, so no sidecars or project file are pinned.
        var source = Capture(path, false, captions,
            expectedRecording: new RecordingMediaFile(path, expectedRecording.Version));
        source._editorRecording = expectedRecording;
        return source;
    }

    /// <summary>An original snapshot that reads the recording through its open handle.</summary>
    public static RecordingExportSource CaptureOriginal(
        OpenedRecordingFile recording, bool captions)
    {
        var source = CaptureOriginal(recording.File.Path, recording.Fingerprint, captions);
        source._openedRecording = recording;
        return source;
    }

    /// <summary>
    /// Accepts only a saved project whose recording, manifest, and edits match
    /// what the editor has open.
    /// </summary>
    public static RecordingExportSource CaptureEdited(
        OpenedProject project, RecordingMediaFile? expectedRecording,
        RecordingTrimState expectedEdits, CancellationToken token = default,
        bool confirmEditMetadata = false,
        ProjectFileFingerprint? expectedRecordingContents = null,
        BrowserNarrationSource? expectedNarration = null,
        OpenedRecordingFile? openedRecording = null)
    {
        token.ThrowIfCancellationRequested();
        var recording = project.RecordingPath;
        // Without a recording path, an expected recording or expected edits there is nothing to
        // match against the editor.
        if (recording is null || expectedRecording is null || expectedEdits is null)
            throw new RecordingExportEditorChangedException();
        var source = Capture(recording, true, true,
            project.ProjectDirectory, expectedRecording);
        if (openedRecording is not null)
        {
            // The open handle must refer to this recording and, when contents are also given,
            // carry exactly that fingerprint.
            if (!openedRecording.Matches(recording)
                || expectedRecordingContents is not null
                   && expectedRecordingContents != openedRecording.Fingerprint)
                throw new ProjectFileContentChangedException();
        }
        expectedRecordingContents ??= openedRecording?.Fingerprint;
        // Expected contents must describe the same version that Capture pinned for the recording.
        if (expectedRecordingContents is not null
            && expectedRecordingContents.Version != expectedRecording.Value.Version)
            throw new ProjectFileContentChangedException();
        // The narration path must be among the pinned files and present at its expected version;
        // an unpinned path or one pinned as absent yields null and fails.
        if (expectedNarration is not null && (
            source._files.GetValueOrDefault(expectedNarration.File.Path)
                is not { } expectedNarrationVersion
            || expectedNarrationVersion != expectedNarration.File.Version))
            throw new BrowserNarrationSourceChangedException();
        source._editorRecording = expectedRecordingContents;
        source._openedRecording = openedRecording;
        source._editorNarration = expectedNarration;
        var projectPath = System.IO.Path.Combine(project.ProjectDirectory, "session.json");
        // Fingerprinting session.json and the edit sidecar before they are read means a write
        // between capture and reading is caught later by RequireCurrent.
        if (confirmEditMetadata)
        {
            source.ConfirmMetadata(projectPath);
            source.ConfirmMetadata(RecordingEditMedia.SidecarPath(recording));
        }
        // Never null here, because Capture throws when session.json is pinned as absent; the
        // pinned write time is passed instead of a fresh read.
        var projectVersion = source._files[projectPath]!.Value;
        int? fileSchema;
        var manifest = LegacyProjectPackageManifest.Read(
            File.ReadAllText(projectPath),
            new DateTimeOffset(projectVersion.LastWriteTimeUtc),
            out fileSchema);
        var current =
            project.Manifest;
        var savedEdits = RecordingTrimStore.Load(recording,
            manifest.Mode == CaptureMode.BrowserTutorial,
            expectedEdits.UsesUnsavedStandardCanvas);
        // Identity fields of the saved manifest and the saved edits must match the editor;
        // skipped-step times are compared only for browser tutorials.
        if (manifest.Id != current.Id || manifest.CreatedAt != current.CreatedAt
            || manifest.Mode != current.Mode
            || manifest.RecordingFile != current.RecordingFile
            || manifest.SourceLanguage != current.SourceLanguage
            || savedEdits.HasBrowserTutorial != expectedEdits.HasBrowserTutorial
            || savedEdits.UsesUnsavedStandardCanvas != expectedEdits.UsesUnsavedStandardCanvas
            || !savedEdits.HasSameEdits(expectedEdits)
            || savedEdits.HasBrowserTutorial
            && !SkippedTimes(manifest).SequenceEqual(SkippedTimes(current)))
            throw new RecordingExportEditorChangedException();
        token.ThrowIfCancellationRequested();
        // Rechecks after session.json and the edit store were read, so a write during those reads
        // fails here.
        source.RequireCurrent();
        // The canvas is taken from the saved edits only after every match succeeded.
        source.Canvas = savedEdits.Canvas;
        source.UsesUnsavedStandardCanvas = savedEdits.UsesUnsavedStandardCanvas;
        return source;

        // Recording times of skipped steps in step order, dropping steps without a time, so
        // SequenceEqual compares them position by position.
        static IEnumerable<double> SkippedTimes(SessionManifest manifest) =>
            manifest.Steps.Where(step => step.IsSkipped)
                .Select(step => step.RecordingTime).OfType<double>();
    }

    RecordingExportSource(string path) => Path = path;
    public string Path { get; }
    /// <summary>The canvas that has been confirmed to contribute to this source.</summary>
    public RecordingCanvas? Canvas { get; private set; }
    public bool UsesUnsavedStandardCanvas { get; private set; }
    /// <summary>
    /// True when the captions path was pinned, which Capture does whenever captions or edited is
    /// requested.
    /// </summary>
    public bool TracksSpeechCaptions =>
        _files.ContainsKey(RecordingCaptions.FilePath(Path));
    /// <summary>
    /// True only when the captions contents were fingerprinted, which needs a source sidecar and a
    /// captions file present at capture.
    /// </summary>
    internal bool HasCapturedSpeech =>
        _metadataContents.ContainsKey(RecordingCaptions.FilePath(Path));
    /// <summary>Cancelled when the editor closes the pinned recording.</summary>
    public CancellationToken EditorClosed => _openedRecording?.Closed ?? default;

    /// <summary>
    /// Pins inputs in order: the recording, then captions when asked for or edited, then for edited
    /// sources the edit sidecar, session.json and each file FindFiles returns.
    /// </summary>
    public static RecordingExportSource Capture(string recordingPath, bool edited,
        bool captions, string? projectDirectory = null,
        RecordingMediaFile? expectedRecording = default)
    {
        var fullRecording = System.IO.Path.GetFullPath(recordingPath);
        var source = new RecordingExportSource(fullRecording);
        // Pin the recording's version before anything reads it.
        source.Add(fullRecording);
        // Rejects an absent or empty recording, or one whose version or normalized path (compared
        // ignoring case) differs from the expected one.
        if (source._files[fullRecording] is not { } recordingVersion
            || recordingVersion.Length <= 0
            || expectedRecording is { } pinned
            && (pinned.Version != recordingVersion
                || !string.Equals(
                    System.IO.Path.GetFullPath(pinned.Path), fullRecording,
                    StringComparison.OrdinalIgnoreCase)))
            throw new RecordingExportSourceChangedException();
        // An absent captions file is a real version too; pinning it rejects
        // one created while the export reads.
        if (captions || edited)
        {
            var captionsPath = RecordingCaptions.FilePath(fullRecording);
            source.Add(captionsPath, editState: true);
            if (RecordingCaptions.FindSourceSidecar(fullRecording) is not null)
                source.ConfirmMetadata(captionsPath);
        }
        if (edited)
        {
            source.Add(
                RecordingEditMedia.SidecarPath(fullRecording), editState: true);
            if (projectDirectory is not null)
            {
                // Captured before its contents are read; confirmation
                // rejects later writes.
                var projectPath = System.IO.Path.Combine(
                    projectDirectory, "session.json");
                source.Add(projectPath, editState: true);
                // An edited source needs an existing session.json.
                if (source._files[projectPath] is null)
                    throw new RecordingExportSourceChangedException();
            }
            foreach (var sidecar in RecordingEditMedia.FindFiles(fullRecording))
                source.Add(sidecar);
        }
        // A final recheck catches any file that changed while the later paths were being read.
        source.RequireCurrent();
        return source;
    }

    /// <summary>
    /// The handle is checked first with its exception translated, then every pinned version, then
    /// every captured fingerprint at its pinned version.
    /// </summary>
    public void RequireCurrent()
    {
        try { _openedRecording?.RequireCurrent(); }
        catch (ProjectFileContentChangedException)
        { throw new RecordingExportSourceChangedException(); }
        foreach (var (path, version) in _files)
        {
            // A path pinned as absent must still read as null, so creating it counts as a change.
            if (ProjectMediaVersion.Read(path) != version)
                throw new RecordingExportSourceChangedException();
        }
        foreach (var (path, expected) in _metadataContents)
        {
            if (CaptureFingerprint(path, expected.Version) != expected)
                throw new RecordingExportSourceChangedException();
        }
    }

    /// <summary>
    /// Remembers the exact contents of every input that contributes to this
    /// source. Runs once; later calls only recheck the pinned versions.
    /// </summary>
    public async Task ConfirmContentsAsync(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        RequireCurrent();
        // Once confirmed, later calls only run the RequireCurrent above.
        if (Volatile.Read(ref _confirmedContents) is not null) return;
        var contents = new Dictionary<string, ProjectFileFingerprint>(StringComparer.OrdinalIgnoreCase);
        foreach (var (path, version) in _files)
        {
            token.ThrowIfCancellationRequested();
            // Paths pinned as absent get no entry, so they are never opened later.
            if (version is { } expected)
            {
                try
                {
                    // The recording read through the open handle is opened once and takes the
                    // handle's fingerprint instead of being hashed from its path.
                    if (path == Path && _openedRecording is { } recording)
                    {
                        await using var stream = await recording
                            .OpenReadAsync(token).ConfigureAwait(false);
                        contents.Add(path, recording.Fingerprint);
                    }
                    else
                        contents.Add(path,
                            _metadataContents.TryGetValue(path, out var captured)
                                ? captured
                                : await ProjectFileFingerprint
                                    .CaptureAsync(path, expected, token)
                                    .ConfigureAwait(false));
                }
                // A file that can no longer be read counts as changed.
                catch (Exception exception)
                    when (exception is IOException or UnauthorizedAccessException)
                {
                    throw new RecordingExportSourceChangedException();
                }
            }
        }
        // Rechecks after the awaited reads, which could overlap a write.
        RequireCurrent();
        // The recording always has an entry, since Capture rejects an absent recording.
        if (_editorRecording is not null
            && contents[Path] != _editorRecording)
            throw new ProjectFileContentChangedException();
        // A narration path with no confirmed entry gives null and so fails the comparison.
        if (_editorNarration is not null
            && contents.GetValueOrDefault(_editorNarration.File.Path)
                != _editorNarration.Fingerprint)
            throw new BrowserNarrationSourceChangedException();
        token.ThrowIfCancellationRequested();
        // If two confirmations race, the first stored result is kept and the other discarded.
        Interlocked.CompareExchange(ref _confirmedContents, contents, null);
    }

    public Task<IDisposable> OpenConfirmedContentsAsync(
        CancellationToken token = default) =>
        OpenConfirmedFilesAsync(ConfirmedFiles.All, token);

    public Task<IDisposable> OpenConfirmedMediaAsync(
        CancellationToken token = default) =>
        OpenConfirmedFilesAsync(ConfirmedFiles.Media, token);

    public Task<IDisposable> OpenConfirmedEditStateAsync(
        CancellationToken token = default) =>
        OpenConfirmedFilesAsync(ConfirmedFiles.EditState, token);

    /// <summary>
    /// Every existing edit-state file except captions must have been fingerprinted at capture, as
    /// CaptureEdited does with confirmEditMetadata; only those fingerprints are then opened.
    /// </summary>
    internal Task<IDisposable> OpenCapturedEditStateAsync(CancellationToken token)
    {
        var captions = RecordingCaptions.FilePath(Path);
        foreach (var file in _editStateFiles)
        {
            if (file != captions && _files[file] is not null
                && !_metadataContents.ContainsKey(file))
                throw new InvalidOperationException(
                    "Capture the recording edit metadata before reading the " +
                    "editor timeline.");
        }
        return OpenConfirmedFilesAsync(
            ConfirmedFiles.EditState, token, _metadataContents);
    }
    /// <summary>
    /// True when no fingerprint was captured for the path, or when the captured one equals the
    /// given fingerprint.
    /// </summary>
    internal bool MatchesCapturedMetadata(
        string path, ProjectFileFingerprint fingerprint) =>
        !_metadataContents.TryGetValue(path, out var expected)
        || expected == fingerprint;

    /// <summary>
    /// Keeps the captured edit-state streams open while loading captions, then rechecks; returns
    /// null when no captions contents were captured.
    /// </summary>
    public async Task<RecordingCaptions?> ReadCapturedSpeechAsync(
        CancellationToken token = default)
    {
        using var inputs = await OpenCapturedEditStateAsync(token)
            .ConfigureAwait(false);
        var captions = HasCapturedSpeech
            ? await RecordingCaptions.LoadAsync(Path, token).ConfigureAwait(false)
            : null;
        RequireCurrent();
        return captions;
    }

    /// <summary>
    /// Which confirmed inputs to open: all of them, the media only, or the
    /// edit state only.
    /// </summary>
    enum ConfirmedFiles
    {
        All,
        Media,
        EditState
    }

    /// <summary>
    /// Opens a stream for each selected path and returns them as one disposable; the caller owns it
    /// and must dispose it.
    /// </summary>
    async Task<IDisposable> OpenConfirmedFilesAsync(
        ConfirmedFiles include, CancellationToken token,
        IReadOnlyDictionary<string, ProjectFileFingerprint>? capturedMetadata = null)
    {
        token.ThrowIfCancellationRequested();
        RequireCurrent();
        var contents = capturedMetadata ?? Volatile.Read(ref _confirmedContents)
            ?? throw new InvalidOperationException(
                "Confirm the recording export inputs before opening them.");
        var lease = new VerifiedInputFiles(contents.Count);
        // On any failure the streams opened so far are disposed; IO and access errors become a
        // changed-source exception.
        try
        {
            foreach (var (path, fingerprint) in contents)
            {
                // All takes every path; otherwise a path is taken when its edit-state membership
                // equals whether EditState was asked for, so Media takes only non-edit-state
                // files.
                if (include == ConfirmedFiles.All
                    || _editStateFiles.Contains(path)
                        == (include == ConfirmedFiles.EditState))
                    lease.Streams.Add(
                        path == Path && _openedRecording is { } recording
                            ? await recording.OpenReadAsync(token)
                                .ConfigureAwait(false)
                            : await fingerprint.OpenVerifiedAsync(
                                path, token).ConfigureAwait(false));
            }
            // Rechecks after the streams are open.
            RequireCurrent();
            return lease;
        }
        // A file that can no longer be opened counts as changed.
        catch (Exception exception)
            when (exception is IOException or UnauthorizedAccessException)
        { lease.Dispose(); throw new RecordingExportSourceChangedException(); }
        catch { lease.Dispose(); throw; }
    }

    /// <summary>
    /// Owns the opened streams and disposes each of them together.
    /// </summary>
    sealed class VerifiedInputFiles : IDisposable
    {
        public VerifiedInputFiles(int capacity)
            => Streams = new(capacity);

        public List<FileStream> Streams { get; }

        public void Dispose()
        {
            foreach (var stream in Streams) stream.Dispose();
        }
    }

    /// <summary>
    /// Absent files are skipped; each path can be confirmed only once, since Dictionary.Add throws
    /// on a duplicate key.
    /// </summary>
    void ConfirmMetadata(string path)
    {
        if (_files[path] is { } version)
            _metadataContents.Add(path, CaptureFingerprint(path, version));
    }

    /// <summary>
    /// Read failures while fingerprinting count as a change to the source.
    /// </summary>
    static ProjectFileFingerprint CaptureFingerprint(
        string path, ProjectMediaVersion version)
    {
        try { return ProjectFileFingerprint.Capture(path, version); }
        catch (Exception exception)
            when (exception is IOException or UnauthorizedAccessException)
        { throw new RecordingExportSourceChangedException(); }
    }

    /// <summary>
    /// The duration is read between two rechecks; a non-positive value raises InvalidDataException.
    /// </summary>
    public double ReadDuration(CancellationToken token = default)
    {
        RequireCurrent();
        var duration = RecordingTrackInventory.ReadDuration(Path, token);
        RequireCurrent();
        return duration > 0
            ? duration
            : throw new InvalidDataException(
                "The original recording duration is unavailable.");
    }

    /// <summary>
    /// For name "demo": original gives "demo-original", custom size 1080 by 1350 gives
    /// "demo-1080x1350", Square gives "demo-1x1", no canvas or another aspect gives "demo".
    /// </summary>
    public string SuggestedName(string name, bool original)
    {
        if (original) return name + "-original";
        return Canvas?.CustomSize is { } custom
            ? FormattableString.Invariant(
                $"{name}-{custom.Width}x{custom.Height}")
            : name + Canvas?.Aspect switch
            {
                RecordingAspect.Wide => "-16x9",
                RecordingAspect.Square => "-1x1",
                RecordingAspect.Vertical => "-9x16",
                _ => ""
            };
    }

    /// <summary>
    /// The first read of a path wins; repeated adds keep that version and only add the edit-state
    /// mark.
    /// </summary>
    void Add(string path, bool editState = false)
    {
        if (!_files.ContainsKey(path)) _files.Add(path, ProjectMediaVersion.Read(path));
        if (editState) _editStateFiles.Add(path);
    }
}

/// <summary>A durable input changed since it first matched.</summary>
public sealed class RecordingExportSourceChangedException : IOException
{
    public RecordingExportSourceChangedException()
        : base("The recording or one of its export inputs changed.") { }
}

/// <summary>
/// Raised when the saved project, its manifest or its edits differ from what the editor has open.
/// </summary>
public sealed class RecordingExportEditorChangedException : IOException
{
    public RecordingExportEditorChangedException()
        : base("The saved recording edits differ from the open editor.") { }
}
