using ValteVik.Windows.Project;

namespace ValteVik.Windows;

/// <summary>What opening a project file did, as the activation queue reads it.</summary>
public enum ProjectOpenResult { Cancelled, Handled, Opened, PauseAndKeep, PauseWithOpenedProject }

/// <summary>Undo and redo of saved video edits; each entry is the state before and after one save.</summary>
internal sealed class RecordingVideoEditHistory
{
    readonly Stack<(RecordingTrimState Before, RecordingTrimState After)> _undo = new(), _redo = new();

    public void Record(RecordingTrimState before, RecordingTrimState after)
    {
        _undo.Push((before, after));
        _redo.Clear();
    }

    /// <summary>The state an undo (or redo) would save, or null when there is none.</summary>
    public RecordingTrimState? Next(bool redo) =>
        redo ? _redo.TryPeek(out var next) ? next.After : null
             : _undo.TryPeek(out var last) ? last.Before : null;

    public void Applied(bool redo, RecordingTrimState current)
    {
        if (redo) { if (_redo.TryPop(out var entry)) _undo.Push((current, entry.After)); }
        else if (_undo.TryPop(out var entry)) _redo.Push((entry.Before, current));
    }

    /// <summary>Clears the history when the saved state is no longer the one it ends at.</summary>
    public bool DiscardIfDiverged(RecordingTrimState? current)
    {
        RecordingTrimState? expected = _undo.TryPeek(out var last) ? last.After : _redo.TryPeek(out var next) ? next.Before : null;
        if (expected is null || (current is not null && current.HasSameEdits(expected))) return false;
        _undo.Clear();
        _redo.Clear();
        return true;
    }
}

/// <summary>The clip track rows the timeline shows: the first lane and, at most, one more.</summary>
internal sealed record VideoTrackRows(int FirstLane, int? SecondLane)
{
    const double Pitch = 62, Height = 56;
    public static readonly VideoTrackRows Collapsed = new(0, null);
    public int Count => SecondLane is null ? 1 : 2;

    /// <summary>The used lanes; a move also offers the next free lane as a drop row.</summary>
    public static VideoTrackRows Resolve(RecordingVideoClips? clips, bool moving)
    {
        var lanes = clips?.Items.Select(clip => clip.Lane).Distinct().Order().ToArray() ?? [];
        if (lanes.Length == 0) return Collapsed;
        int? second = lanes.Length > 1 ? lanes[1] : moving ? lanes[0] + 1 : null;
        return new(lanes[0], second);
    }

    public int RowFor(int lane) => lane == FirstLane ? 0 : lane == SecondLane ? 1 : -1;

    /// <summary>The lane under a point <paramref name="y"/> below the first row's top, or null between or past rows.</summary>
    public int? LaneAt(double y)
    {
        if (y < 0) return null;
        var row = (int)(y / Pitch);
        if (row >= Count || y - row * Pitch >= Height) return null;
        return row == 0 ? FirstLane : SecondLane;
    }

    /// <summary>Where a clip dragged <paramref name="vertical"/> from its lane sits, and the lane it drops on.</summary>
    public (double Offset, int Destination) PlaceMove(int lane, double vertical)
    {
        var offset = Math.Clamp(Math.Max(0, RowFor(lane)) * Pitch + vertical, 0, (Count - 1) * Pitch);
        return (offset, (int)Math.Round(offset / Pitch) == 0 ? FirstLane : SecondLane!.Value);
    }
}
