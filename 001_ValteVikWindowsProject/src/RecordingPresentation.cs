/*
 * Reads and writes the optional input tracks kept inside a recording file: cursor, keystrokes and
 * pointer activity. Read loads only the requested tracks and turns I/O and format failures into
 * null. AppendConfirmedAsync prepares keystroke and cursor metadata tracks and writes nothing when
 * neither yields one. Otherwise it appends them with a check that reloads the staged file before
 * accepting it. AppendAsync performs the same write with no starting fingerprint and discards the
 * result.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>Decoded synchronized inputs kept together as one immutable recording.</summary>
public sealed record RecordingInputPresentation(
    RecordingCursor? Cursor,
    QuickTimeKeystrokes? Keystrokes,
    RecordingPointerActivity? PointerActivity)
{
    /// <summary>The cursor sidecar only when visual styling can modify its pointer.</summary>
    public RecordingCursor? EditableCursor =>
        Cursor?.HasBakedPointer == true ? null : Cursor;
}

public static class RecordingInputTracks
{
    /// <summary>
    /// All flags default to false, giving a presentation with every track null; cancellation is
    /// checked once here and the token is also passed to each loader.
    /// </summary>
    public static RecordingInputPresentation Read(
        string path,
        bool cursor = false,
        bool keystrokes = false,
        bool pointerActivity = false,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        return new RecordingInputPresentation(
            cursor ? ReadOptional(() => RecordingCursor.Load(path, token)) : null,
            keystrokes ? ReadOptional(() => QuickTimeKeystrokes.Load(path, token)) : null,
            pointerActivity
                ? ReadOptional(() => RecordingPointerActivity.Load(path, token))
                : null);
    }

    /// <summary>
    /// Only the four listed exception types become null; any other, including cancellation,
    /// propagates to the caller.
    /// </summary>
    private static T? ReadOptional<T>(Func<T?> load) where T : class
    {
        try
        {
            return load();
        }
        catch (Exception error) when (error is IOException or InvalidDataException
            or UnauthorizedAccessException or OverflowException)
        {
            // A damaged optional presentation sample never invalidates the
            // screenshot/video recording.
            return null;
        }
    }

    public static async Task AppendAsync(
        string path,
        IReadOnlyList<RecordingKeystrokeSample>? keys,
        IReadOnlyList<RecordingCursorSample>? cursor,
        bool editableCursor,
        TimeSpan duration,
        CancellationToken cancellationToken = default)
    {
        await AppendConfirmedAsync(
                path,
                keys,
                cursor,
                editableCursor,
                duration,
                original: null,
                cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null without writing when no track was prepared; otherwise returns the fingerprint
    /// from the append, with original passed through unchanged.
    /// </summary>
    public static async Task<ProjectFileFingerprint?> AppendConfirmedAsync(
        string path,
        IReadOnlyList<RecordingKeystrokeSample>? keys,
        IReadOnlyList<RecordingCursorSample>? cursor,
        bool editableCursor,
        TimeSpan duration,
        ProjectFileFingerprint? original,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        QuickTimeMetadataTrack? keyTrack = QuickTimeKeystrokes.PrepareTrack(keys, duration);
        QuickTimeMetadataTrack? cursorTrack = RecordingCursor.PrepareTrack(
            cursor,
            editableCursor,
            duration,
            cancellationToken);
        List<QuickTimeMetadataTrack> tracks = new(2);
        if (keyTrack != null) tracks.Add(keyTrack);
        if (cursorTrack != null) tracks.Add(cursorTrack);
        if (tracks.Count == 0) return null;
        // The staged file is accepted only if each written track loads back, and the reloaded
        // cursor's baked-pointer flag is the opposite of editableCursor.
        return await QuickTimeTimedMetadata.AppendAsync(
                path,
                ".input-tracks",
                tracks,
                (staging, token) =>
                    (keyTrack == null || QuickTimeKeystrokes.Load(staging, token) != null) &&
                    (cursorTrack == null ||
                     RecordingCursor.Load(staging, token) is { } readback &&
                     readback.HasBakedPointer != editableCursor),
                cancellationToken,
                original)
            .ConfigureAwait(false);
    }
}

/// <summary>
/// One editable caption together with its zero-based ordinal.
/// </summary>
public readonly record struct RecordingCaptionEntry(int Index, RecordingCaption Cue);
