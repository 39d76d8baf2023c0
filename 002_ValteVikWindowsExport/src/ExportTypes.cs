using System.Globalization;

namespace ValteVik.Windows.Export;

/// <summary>The plan an export runs under; only Pro and Team are paid (see ExportEntitlementPolicy).</summary>
public enum ExportEntitlement { Free, Standard, Trial, Pro, Team }

public enum ProjectExportFormat { Pdf, Html, Markdown, Notion, NotionDocumentation, Png, Word }

public enum ProjectImageQuality { Standard, High }

public enum ScreenshotReplyFormat { Png, Jpeg, Tiff, Pdf }

public enum NotionTutorialBlockKind { Heading, Paragraph, NumberedStep, Image, Callout, Note, Error }

/// <summary>The annotation kinds the renderer draws; AnnotationKind values map by name. The same names as ProjectPackageExporter.SharedAnnotationKinds.</summary>
internal enum RenderedAnnotationKind { Arrow, Badge, Ellipse, Highlight, Line, MousePointer, Rectangle, Redaction, Spotlight, Text, TextHighlight }

/// <summary>A prepared file the Windows share sheet can hand to another app.</summary>
public interface IFileShareAttachment
{
    string FileName { get; }
    void RequireCurrentAccess();
    Task WriteToAsync(Stream destination);
}

/// <summary>Cover and header text of an exported document, in one of the supported languages.</summary>
internal sealed record DocumentExportMetadata(string Language, string Summary, string Date, string GeneratedBy)
{
    /// <summary>"ja…" gives "ja", "zh…" gives "zh-Hans", anything else English.</summary>
    public static string SupportedLanguage(string? language) =>
        (language ?? "").Split('-', '_')[0].ToLowerInvariant() switch { "ja" => "ja", "zh" => "zh-Hans", _ => "en" };

    public static DocumentExportMetadata From(ExportProject project, int capturedCount)
    {
        var language = SupportedLanguage(project.PresentationLanguage ?? project.Manifest.SourceLanguage);
        var count = capturedCount.ToString(CultureInfo.InvariantCulture);
        return new(language,
            language switch { "ja" => $"{count} 手順", "zh-Hans" => $"{count} 个步骤", _ => capturedCount == 1 ? "1 step" : $"{count} steps" },
            project.Manifest.CreatedAt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            language switch { "ja" => "ValteVik で作成", "zh-Hans" => "由 ValteVik 生成", _ => "Made with ValteVik" });
    }

    /// <summary>"Brand · 3 steps · 2024-05-01", without the brand when it is empty.</summary>
    public string MetadataLine(string brandName) =>
        string.Join(" · ", new[] { brandName, Summary, Date }.Where(part => part.Length > 0));
}
