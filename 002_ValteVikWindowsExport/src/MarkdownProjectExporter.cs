/*
 * Writes a Markdown document and a sibling image folder through
 * ExportPublisher.PublishMarkdownAsync, which supplies the document path, the image folder path
 * and a token. The document is laid out in order: the logo, the title and an italic metadata line,
 * then each block as a heading, a blockquote note or a numbered step with its screenshot. An
 * optional footer note comes last. The image folder is created only when the first image is
 * written. Image links use the folder's escaped name, so they resolve relative to the document.
 */
using System.Text;
using ValteVik.Contracts;

namespace ValteVik.Windows.Export;

public static class MarkdownProjectExporter
{
    public static Task WriteAsync(
        ExportProject project,
        string destination,
        CancellationToken cancellationToken = default) =>
        ExportPublisher.PublishMarkdownAsync(destination, async (documentPath, imagePath, token) =>
        {
            var document = new ExportDocument(project, ProjectExportFormat.Markdown);
            // Only the last path segment is used, percent-encoded for the link; for example "My
            // Guide_images" becomes "My%20Guide_images".
            var imageDirectoryName = Uri.EscapeDataString(Path.GetFileName(imagePath));
            var lines = new List<string>();
            // The logo leads the document.
            if (document.Options.LogoPng is { } logoPng)
            {
                EnsureImageDirectory(imagePath);
                await File.WriteAllBytesAsync(Path.Combine(imagePath, "logo.png"), logoPng, token);
                // An empty brand name falls back to the alt text "Logo".
                var alt = document.Options.BrandName.Length == 0 ? "Logo" : Escape(document.Options.BrandName);
                lines.Add($"![{alt}]({imageDirectoryName}/logo.png)");
                lines.Add("");
            }
            lines.AddRange([
                "# " + Escape(document.Manifest.Name), "",
                "*" + document.Metadata.MetadataLine(Escape(document.Options.BrandName)) + "*", ""]);
            foreach (var block in document.Blocks)
            {
                token.ThrowIfCancellationRequested();
                var step = block.Step;
                if (step.Kind == ActionKind.SectionHeading)
                {
                    lines.Add("## " + Escape(step.Title));
                    lines.Add("");
                    AppendText(lines, step.Caption);
                    continue;
                }
                if (step.Kind == ActionKind.Annotation)
                {
                    // A blockquote keeps it visibly set apart from the numbered steps.
                    if (!string.IsNullOrWhiteSpace(step.Title))
                        lines.Add("> **" + Escape(step.Title) + "**");
                    // Line endings are normalised and each caption line gets its own "> " prefix,
                    // so a multi-line caption stays inside one blockquote. An empty caption yields
                    // a single "> " line.
                    foreach (var line in step.Caption.Replace("\r\n", "\n").Split('\n'))
                        lines.Add("> " + Escape(line));
                    lines.Add("");
                    continue;
                }
                lines.Add($"### {block.Ordinal}. {Escape(step.Title)}");
                lines.Add("");
                AppendText(lines, step.Caption);
                var rendered = await document.RenderScreenshotPngAsync(block, token);
                if (rendered is not null)
                {
                    EnsureImageDirectory(imagePath);
                    // The ordinal is padded to three digits, so step 7 is saved as step-007.png;
                    // steps from 1000 on get more digits.
                    var imageName = $"step-{block.Ordinal:000}.png";
                    await File.WriteAllBytesAsync(Path.Combine(imagePath, imageName), rendered, token);
                    lines.Add($"![{Escape(step.Title)}]({imageDirectoryName}/{imageName})");
                    lines.Add("");
                }
            }
            // The footer mirrors the custom note of the HTML one.
            if (!string.IsNullOrEmpty(document.Options.FooterNote))
            {
                lines.Add("---");
                lines.Add("");
                lines.Add("*" + Escape(document.Options.FooterNote) + "*");
                lines.Add("");
            }
            // Lines are joined with bare \n and written without a BOM; because the last entry is
            // always "", the file ends with a newline.
            await File.WriteAllTextAsync(documentPath, string.Join('\n', lines), new UTF8Encoding(false), token);
        }, project.AuthorizeStagedFile, cancellationToken,
            tutorialDestination: project.LocalDestination, openPublicationSources: project.OpenPublicationSourcesAsync);

    /// <summary>
    /// The ".valtevik-export" marker is written only when this method creates the folder; an
    /// existing folder is left untouched.
    /// </summary>
    static void EnsureImageDirectory(string path)
    {
        if (Directory.Exists(path))
            return;
        Directory.CreateDirectory(path);
        File.WriteAllText(Path.Combine(path, ".valtevik-export"), "v1");
    }

    /// <summary>
    /// Non-blank text becomes one escaped entry followed by a blank line, which keeps it a separate
    /// paragraph.
    /// </summary>
    static void AppendText(List<string> lines, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return;
        lines.Add(Escape(value));
        lines.Add("");
    }

    internal static string Escape(string value)
    {
        var output = new StringBuilder(value.Length);
        foreach (var character in value)
        {
            // Each listed Markdown punctuation character gets a preceding backslash; for example
            // "a_b (x)" becomes "a\_b \(x\)".
            if (@"\`*_[]()#+-!>|".Contains(character))
                output.Append('\\');
            output.Append(character);
        }
        return output.ToString();
    }
}
