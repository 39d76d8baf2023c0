namespace ValteVik.Windows.Project;

/// <summary>
/// The retained time ranges of a browser tutorial recording and the timed
/// narration lines placed on them.
/// </summary>
public sealed record BrowserTutorialDraft(
    IReadOnlyList<RecordingTimeRange> Ranges,
    IReadOnlyList<BrowserTutorialLine> Lines)
{
    /// <summary>
    /// Returns the captions mapped onto the output video's timeline, leaving
    /// out any caption that falls outside the retained ranges.
    /// </summary>
    public IReadOnlyList<RecordingCaption> OutputCaptions()
    {
        var map = new RecordingVideoTimeMap(Ranges);
        var result = new List<RecordingCaption>(Lines.Count);
        foreach (var line in Lines)
        {
            var caption = line.Caption;
            // Captions keep their order and other fields; only Start and End move to the output
            // timeline, and one with no output range is dropped.
            if (map.OutputRangeFor(new(caption.Start, caption.End)) is { } output)
                result.Add(caption with { Start = output.Start, End = output.End });
        }
        return result;
    }
}
