using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.Export;

public sealed class ExportTests : IDisposable
{
    readonly string _root = Directory.CreateTempSubdirectory("valtevik-export-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// CapturedAt rises by one second per step number, and the screenshot name is padded to four
    /// digits.
    /// </summary>
    static CaptureStep Step(int number, string caption) => new()
    {
        Id = Guid.NewGuid(), Kind = ActionKind.Click, Target = new ActionTarget { Label = "OK", AncestryLabels = [] },
        CapturedAt = DateTimeOffset.UnixEpoch.AddSeconds(number), ScreenshotFile = $"step-{number:0000}.png",
        DisplayID = 1, DisplayFrame = new LogicalRect(0, 0, 64, 48), ScaleFactor = 1, ActionPoint = new LogicalPoint(20, 20),
        Title = $"Open panel {number}", Caption = caption, IsOutcomeUnchangedConfirmed = false, IsSkipped = false,
        IsFramed = false, FramingTightness = 3, ShowsClickHighlight = false, Annotations = [],
    };

    /// <summary>A project folder with session.json and one 64×48 PNG per step, as the library stores it.</summary>
    string WriteProject(string name, int steps, CaptureMode mode = CaptureMode.Steps, string caption = "")
    {
        var directory = Directory.CreateDirectory(Path.Combine(_root, name)).FullName;
        Directory.CreateDirectory(Path.Combine(directory, "images"));
        var manifest = new SessionManifest
        {
            SchemaVersion = SessionManifest.CurrentSchemaVersion, OriginPlatform = CapturePlatform.Windows, Id = Guid.NewGuid(),
            Name = "Guide " + name, CreatedAt = DateTimeOffset.UnixEpoch, UpdatedAt = DateTimeOffset.UnixEpoch, Mode = mode,
            Target = CaptureTarget.Display, SourceLanguage = "en", Tags = [], IsFinished = true,
            Steps = Enumerable.Range(1, steps).Select(number => Step(number, caption)).ToList(),
        };
        // One 64×48 PNG is encoded once and written under every step's file name.
        using var bitmap = new SKBitmap(64, 48);
        bitmap.Erase(SKColors.SteelBlue);
        var png = bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        foreach (var step in manifest.Steps) File.WriteAllBytes(Path.Combine(directory, "images", step.ScreenshotFile!), png);
        var path = Path.Combine(directory, "session.json");
        File.WriteAllText(path, JsonSerializer.Serialize(manifest, ManifestJson.Options));
        return path;
    }

    async Task<string> ExportAsync(ProjectExportFormat format, ExportEntitlement entitlement, int steps = 2)
    {
        // Each format gets its own project folder, so a test can read back the manifest under "p"
        // plus the format name afterwards.
        var manifestPath = WriteProject("p" + format, steps);
        var manifest = ManifestJson.Read(File.ReadAllText(manifestPath));
        var shots = ProjectImporter.ResolveScreenshotPaths(Path.GetDirectoryName(manifestPath)!, manifest);
        var snapshot = await TutorialExportSnapshot.CaptureAsync(manifestPath, new ExportProject(manifest, shots, Entitlement: entitlement));
        var output = Path.Combine(_root, "guide" + format.Extension());
        await snapshot.SaveAsync(TutorialExportDestination.Capture(output, format));
        return output;
    }

    [Fact]
    public async Task PdfHoldsTheStepText()
    {
        var bytes = await File.ReadAllBytesAsync(await ExportAsync(ProjectExportFormat.Pdf, ExportEntitlement.Pro));
        Assert.Equal("%PDF", Encoding.ASCII.GetString(bytes, 0, 4));
        var text = PdfText(bytes);
        Assert.Contains("Open panel 1", text);
        Assert.Contains("Open panel 2", text);
    }

    [Fact]
    public async Task HtmlHoldsStepsAndImages()
    {
        var html = await File.ReadAllTextAsync(await ExportAsync(ProjectExportFormat.Html, ExportEntitlement.Free));
        Assert.Contains("Open panel 1</h3>", html);
        Assert.Contains("Open panel 2</h3>", html);
        // Each step image is inlined as a base64 data URI, exactly one per step.
        Assert.Equal(2, Regex.Matches(html, "<img alt=\"Open panel \\d\" src=\"data:image/png;base64,").Count);
    }

    [Fact]
    public async Task MarkdownLinksStepImages()
    {
        var path = await ExportAsync(ProjectExportFormat.Markdown, ExportEntitlement.Free);
        var markdown = await File.ReadAllTextAsync(path);
        Assert.Contains("### 2. Open panel 2", markdown);
        // The copied images are named by the exporter's own three-digit count, not by the
        // project's four-digit file names.
        Assert.Contains("](guide-images/step-001.png)", markdown);
        Assert.NotNull(SKBitmap.Decode(Path.Combine(_root, "guide-images", "step-002.png")));
    }

    [Fact]
    public async Task FreePlanRefusesPdfAndStopsAtTheStepLimit()
    {
        await Assert.ThrowsAsync<ExportLicenseRequiredException>(() => ExportAsync(ProjectExportFormat.Pdf, ExportEntitlement.Free));
        // The free plan stops after step 10 of 12. The range summary counts the 2 left out, and
        // Team omits none.
        var markdown = await File.ReadAllTextAsync(await ExportAsync(ProjectExportFormat.Markdown, ExportEntitlement.Free, 12));
        Assert.Contains("### 10. Open panel 10", markdown);
        Assert.DoesNotContain("Open panel 11", markdown);
        var manifest = ManifestJson.Read(File.ReadAllText(Path.Combine(_root, "pMarkdown", "session.json")));
        Assert.Equal(2, ExportRangeSummary.Analyze(manifest, ExportEntitlement.Free).OmittedCaptureSteps);
        Assert.Equal(0, ExportRangeSummary.Analyze(manifest, ExportEntitlement.Team).OmittedCaptureSteps);
    }

    [Fact]
    public async Task OriginalCaptionsBecomeSrt()
    {
        var recording = Path.Combine(_root, "take.mp4");
        File.WriteAllBytes(recording, new byte[64]);
        // The cues are stored out of order, so the SRT must sort them by start time and number
        // them from 1.
        File.WriteAllText(RecordingCaptions.FilePath(recording),
            """[{"start":2,"end":3.25,"text":"World"},{"start":0,"end":1.5,"text":"Hello"}]""");
        var output = Path.Combine(_root, "take.srt");
        Assert.True(await OriginalCaptionExporter.SaveAsync(recording, output, null));
        // Times use a comma before the milliseconds, lines end with \n, and a blank line separates
        // the cues.
        Assert.Equal("1\n00:00:00,000 --> 00:00:01,500\nHello\n\n2\n00:00:02,000 --> 00:00:03,250\nWorld\n",
            File.ReadAllText(output));
    }

    [Fact]
    public async Task ScreenshotReplyWithCaptionExportsPng()
    {
        WriteProject("reply", 1, CaptureMode.Screenshot, "Click OK to finish");
        var library = new ProjectLibrary(null, _root, null);
        // Single holds because this test's fresh root holds only this project.
        var item = Assert.Single((await library.ListAsync()).Projects);
        var opened = await library.OpenScreenshotReplyAsync(item);
        var delivery = await ScreenshotReplyDelivery.PrepareAsync(library, item, opened, null);
        var output = Path.Combine(_root, "reply.png");
        await delivery.SaveAsync(output, null, ScreenshotReplyFormat.Png, () => ExportEntitlement.Free);
        using var png = SKBitmap.Decode(output);
        // The caption is laid out above the shot, so the image outgrows the 64×48 screenshot.
        Assert.True(png.Height > 48);
    }

    /// <summary>Maps the glyph ids shown by each Tj/TJ back to text through the fonts' ToUnicode maps.</summary>
    static string PdfText(byte[] pdf)
    {
        var raw = Encoding.Latin1.GetString(pdf);
        var streams = new List<string>();
        foreach (Match match in Regex.Matches(raw, @"stream\r?\n"))
        {
            // Decompression starts right after the keyword line and stops where the compressed
            // data ends.
            using var inflate = new ZLibStream(new MemoryStream(pdf, match.Index + match.Length, pdf.Length - match.Index - match.Length), CompressionMode.Decompress);
            var output = new MemoryStream();
            // The pattern also matches the tail of "endstream", and some streams are not zlib at
            // all. Those throw InvalidDataException and keep only what was inflated before the
            // throw.
            try { inflate.CopyTo(output); } catch (InvalidDataException) { }
            streams.Add(Encoding.Latin1.GetString(output.ToArray()));
        }
        var map = new Dictionary<string, string>();
        // Sections of every font's ToUnicode map: bfchar pairs and bfrange triples.
        foreach (Match section in Regex.Matches(string.Concat(streams), @"beginbf(char|range)(.*?)endbf", RegexOptions.Singleline))
            foreach (Match entry in Regex.Matches(section.Groups[2].Value, section.Groups[1].Value == "char"
                ? @"<(\w{4})>\s*<(\w{4})\w*>" : @"<(\w{4})>\s*<(\w{4})>\s*<(\w{4})>"))
            {
                // The glyph id is the first group and the Unicode code the last group. A bfchar
                // pair maps one glyph, and a bfrange maps first to last onto consecutive codes.
                int first = Convert.ToInt32(entry.Groups[1].Value, 16), code = Convert.ToInt32(entry.Groups[^1].Value, 16);
                int last = entry.Groups.Count == 4 ? Convert.ToInt32(entry.Groups[2].Value, 16) : first;
                // For example, <0003><0005><0041> maps 0003, 0004 and 0005 to A, B and C. Keys are
                // upper-case so that the lookup below matches.
                for (var glyph = first; glyph <= last; glyph++) map[glyph.ToString("X4")] = char.ConvertFromUtf32(code++);
            }
        var text = new StringBuilder();
        foreach (var content in streams.Where(stream => stream.Contains("Tj") || stream.Contains("TJ")))
            foreach (Match run in Regex.Matches(content, @"<([0-9A-Fa-f]+)>"))
                for (var index = 0; index + 4 <= run.Groups[1].Length; index += 4)
                    text.Append(map.GetValueOrDefault(run.Groups[1].Value.Substring(index, 4).ToUpperInvariant(), "?"));
        return text.ToString();
    }
}
