using SkiaSharp;

namespace ValteVik.Windows;

/// <summary>One rendered overlay: a PNG and where it sits on the video frame, in frame pixels.</summary>
internal sealed record VideoCaptionImage(byte[] Png, double X, double Y, double Width, double Height);

/// <summary>
/// Where the live preview puts an overlay badge on a frame, in the frame's units: a caption is
/// centred on AnchorX, a keystroke badge starts at it.
/// </summary>
internal sealed record VideoCaptionLayout(double FontSize, double HorizontalPadding, double VerticalPadding,
    double CornerRadius, double MaximumWidth, double AnchorX, double Bottom);

/// <summary>Renders caption and keystroke overlays as PNG boxes for the video composition.</summary>
internal static class VideoCaptionRenderer
{
    /// <summary>The preview twin of RenderBox's sizes and places; a keystroke badge starts where RenderBox draws it.</summary>
    public static VideoCaptionLayout Layout(double width, double height, bool keystroke, bool portrait)
    {
        var fontSize = Math.Max(12, Math.Min(width, height * 16d / 9) * (keystroke ? portrait ? 0.028 : 0.036 : portrait ? 0.034 : 0.045));
        var maximum = width * (keystroke ? 0.5 : 0.8);
        return new(fontSize, fontSize * 0.6, fontSize * 0.36, fontSize * 0.35, maximum,
            keystroke ? width * 0.04 : width / 2, height * 0.06);
    }

    /// <summary>A caption centred near the bottom, wrapped to 80% of the frame; null when there is nothing to show.</summary>
    public static VideoCaptionImage? Render(string? text, int width, int height, string? language, bool portrait) =>
        RenderBox(text, width, height, language, portrait ? 0.034 : 0.045, 0.8, false);

    /// <summary>A keystroke badge in the lower left corner, on one line.</summary>
    public static VideoCaptionImage? RenderKeystroke(string? text, int width, int height, string? language, bool portrait) =>
        RenderBox(text, width, height, language, portrait ? 0.028 : 0.036, 0.5, true);

    static VideoCaptionImage? RenderBox(string? text, int width, int height, string? language, double sizeRatio,
        double widthRatio, bool keystroke)
    {
        if (string.IsNullOrWhiteSpace(text) || width <= 0 || height <= 0) return null;
        var content = text.Trim();
        var fontSize = (float)Math.Max(12, Math.Min(width, height * 16d / 9) * sizeRatio);
        using var typeface = Typeface(content, language);
        using var font = new SKFont(typeface, fontSize);
        using var paint = new SKPaint { IsAntialias = true, Color = SKColors.White };
        var padding = fontSize * 0.6f;
        var maxText = (float)(width * widthRatio) - padding * 2;
        var lines = keystroke ? [content.ReplaceLineEndings(" ")] : Wrap(content, font, maxText);
        var lineHeight = fontSize * 1.3f;
        var textWidth = Math.Min(maxText, lines.Max(line => font.MeasureText(line)));
        int boxWidth = (int)Math.Ceiling(textWidth + padding * 2), boxHeight = (int)Math.Ceiling(lines.Count * lineHeight + padding * 1.2f);
        using var surface = SKSurface.Create(new SKImageInfo(boxWidth, boxHeight, SKColorType.Rgba8888, SKAlphaType.Premul));
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.Transparent);
        using (var back = new SKPaint { IsAntialias = true, Color = new SKColor(0, 0, 0, 190) })
            canvas.DrawRoundRect(new SKRect(0, 0, boxWidth, boxHeight), fontSize * 0.35f, fontSize * 0.35f, back);
        var baseline = padding * 0.6f - font.Metrics.Ascent + (lineHeight - fontSize) / 2;
        foreach (var line in lines)
        {
            canvas.DrawText(line, boxWidth / 2f, baseline, SKTextAlign.Center, font, paint);
            baseline += lineHeight;
        }
        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        var margin = height * 0.06;
        var x = keystroke ? width * 0.04 : (width - boxWidth) / 2d;
        return new VideoCaptionImage(data.ToArray(), x, height - margin - boxHeight, boxWidth, boxHeight);
    }

    /// <summary>A typeface that has the caption's first non-Latin character, else the default for the language.</summary>
    static SKTypeface Typeface(string text, string? language)
    {
        var special = text.FirstOrDefault(c => c > 0x24F && !char.IsWhiteSpace(c));
        var match = special == default ? null : SKFontManager.Default.MatchCharacter(null, SKFontStyle.Normal,
            string.IsNullOrEmpty(language) ? null : [language], special);
        return match ?? SKTypeface.FromFamilyName(null, SKFontStyle.Bold);
    }

    static List<string> Wrap(string text, SKFont font, float maxWidth)
    {
        var lines = new List<string>();
        foreach (var paragraph in text.ReplaceLineEndings("\n").Split('\n'))
        {
            // Words wrap at spaces; a text without spaces (such as CJK) wraps at characters.
            var words = paragraph.Contains(' ') ? paragraph.Split(' ') : paragraph.Select(c => c.ToString()).ToArray();
            var joiner = paragraph.Contains(' ') ? " " : string.Empty;
            var line = string.Empty;
            foreach (var word in words)
            {
                var candidate = line.Length == 0 ? word : line + joiner + word;
                if (line.Length > 0 && font.MeasureText(candidate) > maxWidth)
                {
                    lines.Add(line);
                    line = word;
                }
                else line = candidate;
            }
            if (line.Length > 0) lines.Add(line);
        }
        return lines.Count == 0 ? [text] : lines;
    }
}
