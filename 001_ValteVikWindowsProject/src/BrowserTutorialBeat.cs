namespace ValteVik.Windows.Project;

/// <summary>
/// One spoken step of a browser tutorial.
/// </summary>
public sealed record BrowserTutorialBeat(
    double First,
    double Last,
    double Lead,
    string Text);

/// <summary>A final timed caption assigned to the capture beat it explains.</summary>
public sealed record BrowserTutorialLine(
    int BeatIndex,
    RecordingCaption Caption);
