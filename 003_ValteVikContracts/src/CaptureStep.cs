/*
 * Holds one captured user action as an immutable record that System.Text.Json reads and writes:
 * when and on which display it happened, the input details, and the choices for how the step is
 * framed, highlighted and annotated. JSON properties with no matching member are kept in
 * ExtensionData so a load-and-save keeps them, and CaptureKind is worked out from that bag rather
 * than stored.
 */
using System.Text.Json.Serialization;

namespace ValteVik.Contracts;

public sealed record CaptureStep
{
    /// <summary>
    /// Members marked required must be present when System.Text.Json deserializes the record, or
    /// deserialization fails; the optional members are left null when absent.
    /// </summary>
    public required Guid Id { get; init; }

    public required ActionKind Kind { get; init; }

    public required ActionTarget Target { get; init; }

    public required DateTimeOffset CapturedAt { get; init; }

    public double? RecordingTime { get; init; }

    public string? ScreenshotFile { get; init; }

    public StepVisualEvidence? VisualEvidence { get; init; }

    public StepOutcomeEvidence? OutcomeEvidence { get; init; }

    public required uint DisplayID { get; init; }

    public required LogicalRect DisplayFrame { get; init; }

    public required double ScaleFactor { get; init; }

    public LogicalPoint? ActionPoint { get; init; }

    public LogicalPoint? DragEndPoint { get; init; }

    public ScrollDirection? ScrollDirection { get; init; }

    public double? ScrollAmount { get; init; }

    public TypingIntent? TypingIntent { get; init; }

    public string? KeyboardShortcut { get; init; }

    public ActionTarget? OutcomeTarget { get; init; }

    public required bool IsOutcomeUnchangedConfirmed { get; init; }

    public required string Title { get; init; }

    public required string Caption { get; init; }

    public required bool IsSkipped { get; init; }

    public StepIntelligence? Intelligence { get; init; }

    public required bool IsFramed { get; init; }

    public required int FramingTightness { get; init; }

    public LogicalRect? CustomCrop { get; init; }

    public required bool ShowsClickHighlight { get; init; }

    /// <summary>
    /// When the JSON has no value for this property, the deserializer leaves this initializer's
    /// value in place.
    /// </summary>
    public uint ClickHighlightColorHex { get; init; } = 0xEC_3013;

    public double? ClickHighlightRadius { get; init; }

    public double? ClickHighlightLineWidth { get; init; }

    public LogicalPoint? ClickHighlightPoint { get; init; }

    public required List<StepAnnotation> Annotations { get; init; }

    /// <summary>
    /// Collects JSON properties without a matching member and writes them back on serialization;
    /// CaptureKind below matches "captureKind" here without regard to case, and gives Step when the
    /// key is absent, is not a string, or does not parse.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, System.Text.Json.JsonElement>? ExtensionData { get; init; }

    /// <summary>A step saved as a clip keeps "captureKind": "clip" among the unmodelled properties.</summary>
    [JsonIgnore]
    public CaptureCaptureKind CaptureKind => ExtensionData?.GetValueOrDefault("captureKind") is { ValueKind: System.Text.Json.JsonValueKind.String } kind
        && Enum.TryParse<CaptureCaptureKind>(kind.GetString(), true, out var value) ? value : CaptureCaptureKind.Step;
}
