/*
 * Tracks unsaved caption edits for screenshot reply steps, keyed by step id, and finds where a
 * dragged step would land among visible rows. Set stores a normalized draft together with the
 * caption it expected on disk. AcceptSaved and Resolve later reconcile those drafts with what was
 * written. The conflict exception carries the step id and the current project.
 */
namespace ValteVik.Windows.Project;

public sealed record ScreenshotReplyCaptionDraft(string Expected, string Text)
{
    public static string Normalize(string text) => text.Replace("\r\n", "\n").Replace('\r', '\n');

    public static string Limit(string text)
    {
        var length = 0;
        for (var count = 0; count < 200 && length < text.Length; count++)
        {
            length += System.Globalization.StringInfo.GetNextTextElementLength(text.AsSpan(length));
        }
        return text[..length];
    }
}

public sealed class ScreenshotReplyCaptionDrafts
{
    private readonly Dictionary<Guid, ScreenshotReplyCaptionDraft> _pending = [];

    public int Count => _pending.Count;
    public string? TextFor(Guid step) => _pending.GetValueOrDefault(step)?.Text;
    public Dictionary<Guid, ScreenshotReplyCaptionDraft> Snapshot() => new(_pending);
    public void Clear() => _pending.Clear();

    public void Set(Guid step, string persisted, string input, ScreenshotReplyCaptionDraft? writing)
    {
        var saved = ScreenshotReplyCaptionDraft.Normalize(persisted);
        var text = ScreenshotReplyCaptionDraft.Normalize(input);
        // A draft is dropped only when the input equals the saved caption and no write is in
        // flight or the in-flight text matches too.
        if (text == saved && (writing is null || text == writing.Text))
        {
            _pending.Remove(step);
            return;
        }
        // Repeated edits keep the Expected of the existing draft; only a brand-new draft takes the
        // current saved caption.
        _pending[step] = new(_pending.GetValueOrDefault(step)?.Expected ?? saved, text);
    }

    public void AcceptSaved(IEnumerable<ValteVik.Contracts.CaptureStep> written)
    {
        foreach (var step in written)
        {
            Resolve(step.Id, ScreenshotReplyCaptionDraft.Normalize(step.Caption), keepDraft: true);
        }
    }

    public void Resolve(Guid step, string? saved, bool keepDraft)
    {
        if (!_pending.TryGetValue(step, out var draft))
        {
            return;
        }
        if (!keepDraft || saved is null || draft.Text == saved)
        {
            _pending.Remove(step);
            return;
        }
        // The draft survives, but its Expected moves to the newly saved caption.
        _pending[step] = draft with { Expected = saved };
    }
}

public sealed class ScreenshotReplyCaptionConflictException : IOException
{
    public ScreenshotReplyCaptionConflictException(Guid stepId, OpenedProject current)
        : base("The screenshot caption changed before saving.")
    {
        StepId = stepId;
        Current = current;
    }

    public Guid StepId { get; }
    public OpenedProject Current { get; }
}

public sealed record ScreenshotReplyTrashResult(ProjectLibraryItem Reply, Exception Error);

public sealed record SavedScreenshotReplySteps(
    OpenedProject Project,
    IReadOnlyList<ValteVik.Contracts.CaptureStep> PreviousSteps,
    IReadOnlyList<ValteVik.Contracts.CaptureStep>? WrittenSteps = null,
    IReadOnlyDictionary<string, ProjectFileFingerprint>? Artwork = null);
public readonly record struct ScreenshotReplyStepRow(int Index, double Top, double Bottom);

public readonly record struct ScreenshotReplyStepInsertion(int Index, double Line)
{
    public static ScreenshotReplyStepInsertion? Find(double y, IReadOnlyList<ScreenshotReplyStepRow> visibleRows)
    {
        ScreenshotReplyStepInsertion? target = null;
        foreach (var row in visibleRows)
        {
            var center = (row.Top + row.Bottom) / 2;
            if (y < center)
            {
                return new(row.Index, row.Top);
            }
            target = new(row.Index + 1, row.Bottom);
        }
        return target;
    }
}
