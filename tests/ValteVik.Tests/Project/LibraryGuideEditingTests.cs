using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;

namespace ValteVik.Tests.Project;

// Library and guide-editing jobs through the calls the app's handlers make: delete, finishing an
// interrupted draft, batch step edits and their undo, annotation kinds, brand preset and logo saves.
public sealed class LibraryGuideEditingTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("valtevik-editing-").FullName;
    private readonly ProjectLibrary _library;

    public LibraryGuideEditingTests() => _library = new ProjectLibrary(null, Path.Combine(_root, "Sessions"), null);

    public void Dispose() => Directory.Delete(_root, true);

    private Task<OpenedProject> InstallAsync() => _library.InstallExampleAsync(new("en-US", "Guide", "Tag",
        [new("A", "One", "1"), new("B", "Two", "2"), new("C", "Three", "3")]));

    [Fact]
    public async Task DeleteSkipsBusyProjects()
    {
        await InstallAsync();
        var item = Assert.Single((await _library.ListAsync()).Projects);
        var busy = await _library.DeleteAsync([item], new HashSet<Guid> { item.Id }, moveToTrash: true);
        Assert.Equal((0, 1), (busy.DeletedCount, busy.BusyCount));
        Assert.Equal(1, (await _library.DeleteAsync([item], new HashSet<Guid>(), moveToTrash: true)).DeletedCount);
        Assert.Empty((await _library.ListAsync()).Projects);
    }

    [Fact]
    public async Task InterruptedDraftWithoutStepsOrRecordingIsNotFinished()
    {
        var project = await InstallAsync();
        var manifest = Path.Combine(project.ProjectDirectory, "session.json");
        await ProjectManifestStore.WriteAsync(manifest, project.Manifest with { Steps = [], IsFinished = false }, default);
        var empty = Assert.Single((await _library.ListAsync()).Projects);
        await Assert.ThrowsAsync<InterruptedCaptureUnavailableException>(() => _library.MarkInterruptedDraftFinishedAsync(empty));
        Assert.False(Assert.Single((await _library.ListAsync()).Projects).IsFinished);

        await ProjectManifestStore.WriteAsync(manifest, project.Manifest with { IsFinished = false }, default);
        Assert.True(await _library.MarkInterruptedDraftFinishedAsync(Assert.Single((await _library.ListAsync()).Projects)));
        Assert.True(Assert.Single((await _library.ListAsync()).Projects).IsFinished);
    }

    [Fact]
    public async Task BatchStepEditsSaveAndUndo()
    {
        var project = await InstallAsync();
        var ids = project.Manifest.Steps.Select(step => step.Id).ToArray();
        var selection = new HashSet<Guid> { ids[0], ids[1] };

        // Skip selection, then undo by saving the manifest it replaced.
        var skipped = await ProjectManifestStore.SaveAsync(project,
            ProjectStepVisibility.SetSkipped(project.Manifest, selection, true, "Changed by the author"));
        Assert.Equal([true, true, false], skipped.Steps.Select(step => step.IsSkipped));
        var current = project with { Manifest = skipped };
        current = current with { Manifest = await ProjectManifestStore.SaveAsync(current, project.Manifest) };
        Assert.All(current.Manifest.Steps, step => Assert.False(step.IsSkipped));

        // Merge selection keeps the first step and carries the second's title into its caption.
        var survivor = ProjectStepMerge.SurvivorId(current.Manifest.Steps, selection);
        Assert.Equal(ids[0], survivor);
        var merged = ProjectStepMerge.Apply(current.Manifest, survivor!.Value, selection);
        Assert.Equal([ids[0], ids[2]], merged.Steps.Select(step => step.Id));

        // A drop moves the dragged step; its undo entry restores the visible order it replaced.
        var before = ProjectStepVisibility.VisibleOrder(current.Manifest);
        var moved = await ProjectManifestStore.SaveAsync(current, ProjectStepVisibility.MoveVisible(
            current.Manifest, new HashSet<Guid> { ids[2] }, ids[0], false, before));
        Assert.Equal([ids[2], ids[0], ids[1]], ProjectStepVisibility.VisibleOrder(moved));
        var undone = await ProjectManifestStore.RestoreVisibleProjectStepOrderAsync(current with { Manifest = moved },
            ProjectStepVisibility.VisibleOrder(moved), before);
        Assert.Equal(ids, ProjectStepVisibility.VisibleOrder(undone!.Saved));
    }

    [Fact]
    public async Task PackageFormatAndRendererShareOneAnnotationKindList()
    {
        Assert.Equal(Enum.GetNames<RenderedAnnotationKind>().Order(),
            ProjectPackageExporter.SharedAnnotationKinds.Select(kind => kind.ToString()).Order());
        var project = await InstallAsync();
        var marks = ProjectPackageExporter.SharedAnnotationKinds
            .Select(kind => StepAnnotation.CreateDefault(kind, new LogicalRect(0, 0, 800, 600), "Note")).ToList();
        var step = project.Manifest.Steps[0] with { Annotations = marks };
        project = project with { Manifest = await ProjectManifestStore.SaveAsync(project,
            project.Manifest with { Steps = [step, .. project.Manifest.Steps.Skip(1)] }) };

        // Every kind the editor's tools make is packaged and drawn.
        await new ProjectPackageExporter().ExportAsync(project, Path.Combine(_root, "guide.valtevik"));
        Assert.Equal(marks.Count, AnnotationParser.Parse(marks, step.Id).Count);
    }

    [Fact]
    public async Task BrandPresetImportAndLogoRemovalAreSaved()
    {
        var store = new AppPreferencesStore(Path.Combine(_root, "Settings"));
        var coordinator = new SettingsCommitCoordinator(store, null!);
        var path = Path.Combine(_root, "team" + SharedBrandPreset.FileExtension);
        await SharedBrandPreset.FromPreferences(new AppPreferences { BrandName = "Acme", AccentHex = "#112233" }).WriteAsync(path);

        await using (var stream = File.OpenRead(path))
            await coordinator.ApplySharedBrandAsync(await SharedBrandPreset.ReadAsync(stream), default, null);
        await coordinator.SaveBrandLogoAsync(null, default, null);

        var saved = await new AppPreferencesStore(Path.Combine(_root, "Settings")).LoadAsync();
        Assert.Equal(("Acme", "#112233", ""), (saved.BrandName, saved.AccentHex, saved.BrandLogoBase64));
        // "No logo" is stored as an empty string and exports as a preset without a logo.
        Assert.Null(SharedBrandPreset.FromPreferences(saved).LogoPng);
    }
}
