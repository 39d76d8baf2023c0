using System.Text.Json;
using ValteVik.Contracts;
using ValteVik.Tests.Intelligence;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.Export;

/// <summary>Notes and sections as the editor inserts them, read under the names each export and count uses.</summary>
public sealed class StepKindTests : IDisposable
{
    readonly string _root = Directory.CreateTempSubdirectory("valtevik-kinds-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>A click, the editor's "Insert section" and "Insert note", then more clicks, saved as the library stores it.</summary>
    string WriteProject(int clicks)
    {
        // The section and note sit between click 1 and click 2. Later clicks are numbered 2 up to
        // clicks, so clicks is the total number of clicks.
        var manifest = Sessions.Manifest([
            Sessions.Step(ActionKind.Click, "Open panel 1", 1),
            Sessions.Step(ActionKind.DocumentSection, "Settings", 1),
            Sessions.Step(ActionKind.DocumentNote, "Mind the draft", 1) with { Caption = "Unsaved work is lost" },
            .. Enumerable.Range(2, clicks - 1).Select(number => Sessions.Step(ActionKind.Click, $"Open panel {number}", number))]);
        var path = Path.Combine(Directory.CreateDirectory(Path.Combine(_root, "p" + clicks)).FullName, "session.json");
        File.WriteAllText(path, JsonSerializer.Serialize(manifest, ManifestJson.Options));
        return path;
    }

    async Task<string> ExportAsync(ProjectExportFormat format)
    {
        var manifestPath = WriteProject(2);
        var manifest = ManifestJson.Read(File.ReadAllText(manifestPath));
        var shots = ProjectImporter.ResolveScreenshotPaths(Path.GetDirectoryName(manifestPath)!, manifest);
        var snapshot = await TutorialExportSnapshot.CaptureAsync(manifestPath, new ExportProject(manifest, shots));
        var output = Path.Combine(_root, "guide" + format.Extension());
        await snapshot.SaveAsync(TutorialExportDestination.Capture(output, format));
        return File.ReadAllText(output);
    }

    [Fact]
    public void EveryStoredNameReadsAndEachKindWritesOneName()
    {
        // Alternate stored names must all read, while writing uses one name per kind.
        string[] stored = ["documentNote", "projectNote", "annotation", "note", "documentSection", "sectionTitle", "sectionHeading",
            "heading", "chapter", "textEntry", "textInput", "typing", "leftClick", "keyboardShortcut"];
        var json = JsonSerializer.Serialize(stored.Select(name => new { kind = name }));
        var read = JsonSerializer.Deserialize<List<StepKind>>(json, ManifestJson.Options)!;
        // For example, documentNote, projectNote, annotation and note all read as the note kind
        // and write back as "note".
        Assert.Equal(["note", "note", "note", "note", "section", "section", "section", "section", "section", "type", "type", "type",
            "click", "hotkey"], read.Select(step => JsonSerializer.SerializeToElement(step, ManifestJson.Options).GetProperty("kind").GetString()));
    }

    /// <summary>
    /// A one-property record, so every stored name goes through the same ActionKind conversion the
    /// manifest options apply.
    /// </summary>
    sealed record StepKind(ActionKind Kind);

    [Fact]
    public async Task HtmlAndMarkdownShowTheSectionAndNoteUnnumbered()
    {
        var markdown = await ExportAsync(ProjectExportFormat.Markdown);
        // The section and the note take no number, so the next click is numbered 2.
        Assert.Contains("### 1. Open panel 1\n\n## Settings\n\n> **Mind the draft**\n> Unsaved work is lost\n\n### 2. Open panel 2", markdown);
        var html = await ExportAsync(ProjectExportFormat.Html);
        Assert.Contains("<h2>Settings</h2>", html);
        Assert.Contains("<aside class=\"note\"><p class=\"note-title\">Mind the draft</p>", html);
        Assert.Contains("<span class=\"num\">2</span>Open panel 2</h3>", html);
    }

    [Fact]
    public async Task PdfAndNotionShowTheSectionAndNoteAndTheFreePlanCountsOnlyClicks()
    {
        // Eleven clicks plus one section and one note.
        var manifest = ManifestJson.Read(File.ReadAllText(WriteProject(11)));
        var pages = new List<string>();
        // An empty screenshot map and Stream.Null keep the check to the text collected per page.
        await PdfProjectExporter.RenderAsync(new ExportDocument(new ExportProject(manifest, new Dictionary<Guid, string>(),
            Entitlement: ExportEntitlement.Pro), ProjectExportFormat.Pdf), Stream.Null, default, pages.Add);
        // Only the clicks are counted: 11 steps, not 13.
        Assert.Contains("11 steps", pages[0]);
        Assert.Contains("2025-03-01\nSettings\nValteVik", pages[2]);
        Assert.Contains("2025-03-01\nMind the draft\nUnsaved work is lost\nValteVik", pages[3]);
        // Click 2 is on page 5, labelled 2 / 11 even though the section and the note have pages of
        // their own.
        Assert.Contains("2\nOpen panel 2\nValteVik 2025-03-01\n2 / 11", pages[4]);

        using var artifact = await NotionTutorialArtifact.PrepareAsync(new ExportProject(manifest, new Dictionary<Guid, string>()));
        Assert.Equal([NotionTutorialBlockKind.NumberedStep, NotionTutorialBlockKind.Heading, NotionTutorialBlockKind.Note,
            NotionTutorialBlockKind.Paragraph, NotionTutorialBlockKind.NumberedStep], artifact.Blocks.Take(5).Select(block => block.Kind));
        // Eleven clicks on the free plan omit only 1, so the 10-step limit counts clicks only, not
        // the section or the note.
        Assert.Equal(1, ExportRangeSummary.Analyze(manifest, ExportEntitlement.Free).OmittedCaptureSteps);
    }
}
