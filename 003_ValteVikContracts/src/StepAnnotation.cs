using System.IO;

namespace ValteVik.Contracts;

/// <summary>
/// A mark drawn over a step screenshot, in source-image coordinates. Point kinds (Text, Number,
/// MousePointer) use Start only; the others span Start..End.
/// </summary>
public sealed record StepAnnotation
{
    public const uint DefaultColorHex = 0xEC_3013;
    public const double MaximumFontSize = 4096;

    public required Guid Id { get; init; }
    public required AnnotationKind Kind { get; init; }
    public required LogicalPoint Start { get; init; }
    public required LogicalPoint End { get; init; }
    public string Text { get; init; } = string.Empty;
    public uint ColorHex { get; init; } = DefaultColorHex;
    public double LineWidth { get; init; } = 6;
    public bool IsFilled { get; init; }
    public double Opacity { get; init; } = 1;
    public double FontSize { get; init; } = 24;
    public bool RequiresPrivacyReview { get; init; }

    /// <summary>
    /// A new mark centred in <paramref name="bounds"/>: point kinds at the centre, the others spanning the
    /// middle third horizontally and a quarter of the height (arrows and lines run left to right).
    /// </summary>
    public static StepAnnotation CreateDefault(AnnotationKind kind, LogicalRect bounds, string text)
    {
        var center = new LogicalPoint(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
        bool point = kind is AnnotationKind.Text or AnnotationKind.Number or AnnotationKind.MousePointer;
        double halfWidth = bounds.Width / 6, halfHeight = kind is AnnotationKind.Arrow or AnnotationKind.Line ? 0 : bounds.Height / 8;
        return new StepAnnotation
        {
            Id = Guid.NewGuid(),
            Kind = kind,
            Start = point ? center : new LogicalPoint(center.X - halfWidth, center.Y - halfHeight),
            End = point ? center : new LogicalPoint(center.X + halfWidth, center.Y + halfHeight),
            Text = text ?? string.Empty,
            IsFilled = kind is AnnotationKind.Redaction or AnnotationKind.AutomationRedaction or AnnotationKind.TextHighlight
                or AnnotationKind.Highlight or AnnotationKind.Highlighter,
            Opacity = kind is AnnotationKind.TextHighlight or AnnotationKind.Highlight or AnnotationKind.Highlighter ? 0.35 : 1,
            FontSize = kind == AnnotationKind.MousePointer
                ? Math.Clamp(Math.Round(bounds.Width * 0.04), 24, MaximumFontSize)
                : Math.Clamp(bounds.Width * 0.022, 18, MaximumFontSize)
        };
    }

    /// <summary>Returns this mark, or throws InvalidDataException when a field could not be drawn.</summary>
    public StepAnnotation Validated()
    {
        if (!Enum.IsDefined(Kind)) throw new InvalidDataException($"Unknown annotation kind {(int)Kind}.");
        if (!double.IsFinite(Start.X) || !double.IsFinite(Start.Y) || !double.IsFinite(End.X) || !double.IsFinite(End.Y))
            throw new InvalidDataException("Annotation points must be finite.");
        if (!double.IsFinite(LineWidth) || LineWidth <= 0 || LineWidth > 512)
            throw new InvalidDataException("Annotation line width is out of range.");
        if (!double.IsFinite(Opacity) || Opacity < 0 || Opacity > 1)
            throw new InvalidDataException("Annotation opacity is out of range.");
        if (!double.IsFinite(FontSize) || FontSize <= 0 || FontSize > MaximumFontSize)
            throw new InvalidDataException("Annotation font size is out of range.");
        if (ColorHex > 0xFF_FFFF) throw new InvalidDataException("Annotation colour must be 0xRRGGBB.");
        if (Text is null || (Kind == AnnotationKind.Text && string.IsNullOrWhiteSpace(Text)))
            throw new InvalidDataException("A text annotation needs text.");
        return this;
    }
}
