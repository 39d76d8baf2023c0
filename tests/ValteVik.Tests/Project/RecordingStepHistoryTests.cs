using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.Project;

public sealed class RecordingStepHistoryTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("valtevik-history-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task RestoreWritesTargetOnlyWhileManifestAndScreenshotsAreUnchanged()
    {
        var library = new ProjectLibrary(null, Path.Combine(_root, "Sessions"), null);
        var project = await library.InstallExampleAsync(new("en-US", "Guide", "Tag",
            [new("A", "One", "1"), new("B", "Two", "2"), new("C", "Three", "3")]));
        var step = project.Manifest.Steps[0];
        var screenshot = project.ScreenshotPaths[step.Id];
        // Fingerprints record each screenshot as it was when the edit happened; restore checks
        // them against the files on disk.
        var shots = new Dictionary<string, ProjectFileFingerprint>
        {
            [step.ScreenshotFile!] = await ProjectFileFingerprint.CaptureAsync(screenshot, ProjectMediaVersion.Read(screenshot)!.Value)
        };
        var target = project.Manifest with { Steps = [step with { Title = "Undone" }, .. project.Manifest.Steps.Skip(1)] };

        // The current manifest equals the expected one and the screenshot is unchanged, so the
        // target is written and returned.
        var saved = await ProjectManifestStore.RestoreRecordingStepHistoryAsync(project, project.Manifest, target, shots);
        Assert.Equal("Undone", saved!.Steps[0].Title);
        var current = project with { Manifest = saved };
        // A stale expected manifest is a conflict.
        Assert.Null(await ProjectManifestStore.RestoreRecordingStepHistoryAsync(current, project.Manifest, target, shots));
        // So is a screenshot that changed since the edit was recorded.
        await File.AppendAllTextAsync(screenshot, "x");
        // The expected manifest matches the current one here, so only the appended byte in the
        // screenshot makes this refuse.
        Assert.Null(await ProjectManifestStore.RestoreRecordingStepHistoryAsync(current, saved, project.Manifest, shots));
    }

    [Fact]
    public async Task StepsKeepTheirSeekPositionsWhenTheRecordingDurationIsUnknown()
    {
        var library = new ProjectLibrary(null, Path.Combine(_root, "Sessions"), null);
        var project = await library.InstallExampleAsync(new("en-US", "Guide", "Tag",
            [new("A", "One", "1"), new("B", "Two", "2"), new("C", "Three", "3")]));
        var step = project.Manifest.Steps[0] with { RecordingTime = 2 };
        // A duration of 0 counts as unknown, yet step A still seeks to its own RecordingTime of 2
        // seconds.
        var manifest = project.Manifest with { RecordingDuration = 0, Steps = [step] };

        var timeline = RecordingTimeline.Create(manifest, true);
        Assert.Equal(TimeSpan.FromSeconds(2), timeline.SeekPosition(step.Id));
    }
}
