using SkiaSharp;

namespace ValteVik.Windows.Export;

public static partial class PdfProjectExporter
{
    /// <summary>Draws the effective watermark diagonally across the page centre; nothing when it is empty.</summary>
    private static void DrawWatermark(SKCanvas canvas, ExportDocument document, SKTypeface bold, SKSize page,
                                      ExportTextLayout typography, PreviewPageText? previewText)
    {
        var text = document.Options.EffectiveWatermark;
        if (text.Length == 0) return;
        using var paint = Paint(bold, 64, Ink.WithAlpha(18));
        var width = typography.Measure(text, paint);
        // Shrinks long marks so they fit the page diagonal.
        var diagonal = (float)Math.Sqrt(page.Width * page.Width + page.Height * page.Height) * 0.8f;
        if (width > diagonal) { paint.TextSize *= diagonal / width; width = diagonal; }
        canvas.Save();
        canvas.Translate(page.Width / 2, page.Height / 2);
        canvas.RotateDegrees(-30);
        typography.Draw(canvas, text, -width / 2, paint.TextSize / 3, paint);
        canvas.Restore();
        previewText?.Add(text);
    }
}
