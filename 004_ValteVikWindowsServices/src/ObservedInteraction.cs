using ValteVik.Contracts;
using ValteVik.Intelligence;

namespace ValteVik.Windows.Services;

/// <summary>
/// A recorded user action together with everything the OS said about the element it happened
/// on. The action and its target travel as one value, on purpose: the step that gets written
/// must be the one that was observed, not a neighbouring event recorded a moment later.
/// </summary>
public sealed record ObservedInteraction(
    ActionKind Kind,
    DateTimeOffset CapturedAt,
    double RecordingTime,
    LogicalPoint? Point,
    LogicalPoint? DragEndPoint,
    TypingIntent? TypingIntent,
    string? KeyboardShortcut,
    bool IsSecureInput,
    LogicalRect DisplayFrame,

    string? Label,
    string? Role,
    string? RoleDescription,
    string? Identifier,
    string? Help,
    bool? IsEnabled,
    IReadOnlyList<string> AncestryLabels,
    string? AppName,
    string? WindowTitle,
    LogicalRect? ElementFrame)
{
    /// <summary>
    /// The raw desktop observation the action was read from, when there is one. Carried
    /// through so recording can persist the actual prompt context.
    /// </summary>
    internal DesktopControlReading? ControlReading { get; init; }

    /// <summary>
    /// What the clicked element reports once the click has landed — the enabled switch and
    /// sibling labels read after a settle, so the before/after pair can name the element only
    /// when there are genuinely two states to describe.
    /// </summary>
    internal ObservedInteraction? Outcome { get; init; }

    /// <summary>
    /// The click landed and the element still reports the same selection afterwards — so it
    /// was already in the requested state and this click changed nothing, the way a radio
    /// button that is already chosen is re-clicked. Used to skip a frame of that element:
    /// a baked-in "Tap Target again" caption over a picture that is necessarily identical to
    /// the one before it is the duplicate-looking step the reviewer keeps stamping out.
    /// </summary>
    internal bool SelectionUnchanged { get; init; }

    /// <summary>
    /// The step needs no picture of its own and must not borrow the previous one's: a click on
    /// a field whose text cannot be read captions as "Type in the <field> field" at that exact
    /// point, so the click's own frame (a still-closed keyboard, at that spot) stays as its
    /// zoom source but contributes no poster frame — until a keystroke opens the frame that
    /// shows the field being written into.
    /// </summary>
    internal bool SuppressScreenshot { get; init; }

    /// <summary>
    /// Whether the element expected to react to this action was actually identified. A live
    /// accessibility snapshot still contains useful context (its window, dialog, toolbar,
    /// etc.) even when the pointer was over an unnamed slider rail or empty canvas — and
    /// recording must not stamp that container onto the step as though it were the target, nor
    /// crop the frame to it.
    /// </summary>
    public bool HasSpecificTarget =>
        !string.IsNullOrWhiteSpace(Label)
        || !string.IsNullOrWhiteSpace(Identifier)
        || Role is not (null or "pane" or "window");
}
