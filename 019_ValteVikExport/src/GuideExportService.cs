/*
 * Turns a guide into either one PDF file or a Markdown file with a folder of PNG images. Both
 * exports walk the steps in Position order. Each step's screenshot path, marker position,
 * visibility and crop go through RenderStepImage to the marker renderer, and a null image becomes
 * a "Screenshot unavailable" placeholder. The PDF path renders every image first, then builds and
 * writes the QuestPDF document inside Task.Run. The Markdown path writes each image as it goes and
 * writes guide.md last, in a folder named by SanitizeFileName.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using ValteVik.Core.Models;
using ValteVik.Core.Services;

namespace ValteVik.Export;

/// <summary>Exports guides to PDF and Markdown without external processes or online services.</summary>
public sealed class GuideExportService : IGuideExportService
{
    /// <summary>
    /// Read once so that SanitizeFileName does not fetch the character set on every call.
    /// </summary>
    private static readonly char[] InvalidFileNameCharacters = Path.GetInvalidFileNameChars();
    private readonly IMarkerImageRenderer _markerImageRenderer;

    /// <summary>Initializes a guide exporter using marker and crop rules selected by the application.</summary>
    public GuideExportService(MarkerRenderSettings? markerSettings = null, IMarkerImageRenderer? markerImageRenderer = null)
    {
        var settings = markerSettings ?? new MarkerRenderSettings();
        // A supplied renderer is used as given, and the settings built above then play no part
        // here.
        _markerImageRenderer = markerImageRenderer ?? new MarkerImageRenderer(settings);
    }

    /// <inheritdoc />
    public async Task<GuideExportResult> ExportPdfAsync(GuideDocument guide, string outputPath, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(guide);
        ArgumentException.ThrowIfNullOrWhiteSpace(outputPath);
        cancellationToken.ThrowIfCancellationRequested();

        // GetFullPath resolves a relative path against the current directory, so a bare file name
        // still yields a folder; the throw is reached only when no directory name exists, such as
        // for a root path.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath)) ?? throw new InvalidOperationException("An output folder is required."));
        // QuestPDF needs a license type set before a document is generated.
        QuestPDF.Settings.License = global::QuestPDF.Infrastructure.LicenseType.Community;

        // Images are rendered here on the calling thread, before Task.Run, so the document
        // composition below only reads bytes already in memory.
        var rendered = new List<(GuideStepDocument Step, byte[]? Image)>();
        foreach (var step in guide.Steps.OrderBy(step => step.Position))
        {
            cancellationToken.ThrowIfCancellationRequested();
            rendered.Add((step, RenderStepImage(step)));
        }

        // The token only stops the task from starting; once PDF generation is running it is not
        // cancelled.
        await Task.Run(() =>
        {
        Document.Create(document =>
        {
            document.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(36);
                page.DefaultTextStyle(style => style.FontFamily("Lato").FontSize(10).FontColor("#1B2430"));
                page.Header().Column(header =>
                {
                    header.Item().Text(guide.Title).FontSize(24).SemiBold().FontColor("#18233A");
                    if (!string.IsNullOrWhiteSpace(guide.Description))
                    {
                        header.Item().PaddingTop(6).Text(guide.Description).FontSize(11).FontColor("#596579");
                    }
                });

                page.Content().PaddingTop(20).Column(column =>
                {
                    column.Spacing(18);
                    foreach (var item in rendered)
                    {
                        // EnsureSpace(180) moves a step to the next page when less than 180 points
                        // remain, so a step heading is not left alone at the bottom of a page.
                        column.Item().EnsureSpace(180).Column(stepColumn =>
                        {
                            stepColumn.Item().Text($"Step {item.Step.Position} — {item.Step.Title}").FontSize(15).SemiBold();
                            if (!string.IsNullOrWhiteSpace(item.Step.Description))
                            {
                                stepColumn.Item().PaddingTop(4).Text(item.Step.Description).FontColor("#596579");
                            }

                            if (item.Image is not null)
                            {
                                // FitWidth scales the screenshot to the column width, whatever its
                                // pixel size.
                                stepColumn.Item().PaddingTop(9).Border(1).BorderColor("#D9DEE8").Image(item.Image).FitWidth();
                            }
                            else
                            {
                                stepColumn.Item().PaddingTop(9).Padding(20).Background("#F1F3F7").Text("Screenshot unavailable").FontColor("#69758A");
                            }
                        });
                    }
                });

                page.Footer().AlignCenter().Text(text =>
                {
                    text.Span("Created with ValteVik  •  ").FontColor("#7B8494");
                    text.CurrentPageNumber().FontColor("#7B8494");
                });
            });
        }).GeneratePdf(outputPath);
        }, cancellationToken).ConfigureAwait(false);

        // Reports outputPath exactly as passed in, not the full path resolved above.
        return new GuideExportResult(outputPath, "PDF");
    }

    /// <inheritdoc />
    public async Task<GuideExportResult> ExportMarkdownAsync(GuideDocument guide, string outputDirectory, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(guide);
        ArgumentException.ThrowIfNullOrWhiteSpace(outputDirectory);

        // The folder is named after the cleaned title, so exporting the same title again writes
        // into the same folder and overwrites its files.
        var guideDirectory = Path.Combine(outputDirectory, SanitizeFileName(guide.Title));
        var assetsDirectory = Path.Combine(guideDirectory, "assets");
        // CreateDirectory also creates the guide folder that contains assets.
        Directory.CreateDirectory(assetsDirectory);

        var markdown = new System.Text.StringBuilder().Append("# ").AppendLine(guide.Title).AppendLine();
        if (!string.IsNullOrWhiteSpace(guide.Description))
        {
            markdown.AppendLine(guide.Description).AppendLine();
        }

        foreach (var step in guide.Steps.OrderBy(step => step.Position))
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Invariant culture with three-digit padding: Position 7 gives step-007.png, and
            // Position 1234 gives step-1234.png; two steps with the same Position share one file
            // name.
            var imageName = string.Create(CultureInfo.InvariantCulture, $"step-{step.Position:000}.png");
            var imagePath = Path.Combine(assetsDirectory, imageName);
            var image = RenderStepImage(step);
            if (image is not null)
            {
                // No file is written when the image is null, and the Markdown then shows the
                // placeholder text instead of a link.
                await File.WriteAllBytesAsync(imagePath, image, cancellationToken).ConfigureAwait(false);
            }

            markdown.Append("## Step ").Append(step.Position).Append(" — ").AppendLine(step.Title).AppendLine();
            if (!string.IsNullOrWhiteSpace(step.Description))
            {
                markdown.AppendLine(step.Description).AppendLine();
            }

            if (image is not null)
            {
                // The link is relative, so assets/step-007.png resolves from the folder that holds
                // guide.md.
                markdown.Append("![Step ").Append(step.Position).Append("](assets/").Append(imageName).AppendLine(")").AppendLine();
            }
            else
            {
                markdown.AppendLine("_Screenshot unavailable_").AppendLine();
            }
        }

        var guidePath = Path.Combine(guideDirectory, "guide.md");
        // UTF8Encoding(false) writes the text without a byte order mark.
        await File.WriteAllTextAsync(guidePath, markdown.ToString(), new System.Text.UTF8Encoding(false), cancellationToken).ConfigureAwait(false);
        return new GuideExportResult(guidePath, "Markdown");
    }

    /// <summary>Removes invalid filename characters while retaining readable names.</summary>
    public string SanitizeFileName(string value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(value);
        // Trims first, replaces each invalid character with '_', then strips trailing dots and
        // spaces; on Windows "  Q3: report.  " becomes "Q3_ report".
        var cleaned = new string(value.Trim().Select(character => InvalidFileNameCharacters.Contains(character) ? '_' : character).ToArray()).TrimEnd('.', ' ');
        // A value such as "..." is emptied by TrimEnd and falls back to "Untitled Guide".
        return string.IsNullOrWhiteSpace(cleaned) ? "Untitled Guide" : cleaned;
    }

    /// <summary>
    /// Returns null without calling the renderer when the step has no effective screenshot path.
    /// </summary>
    private byte[]? RenderStepImage(GuideStepDocument step)
    {
        var sourcePath = step.EffectiveScreenshotPath;
        return sourcePath is null
            ? null
            : _markerImageRenderer.RenderPng(new MarkerImageRenderRequest(
                sourcePath,
                step.MarkerX,
                step.MarkerY,
                step.MarkerVisible,
                step.EffectiveCrop));
    }
}
