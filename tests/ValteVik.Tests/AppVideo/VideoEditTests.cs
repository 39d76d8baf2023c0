using ValteVik.Windows.Project;

namespace ValteVik.Tests.AppVideo;

public sealed class VideoEditTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("valtevik-video-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task StepFramingSavesOnlyOverTheFramingShown()
    {
        var project = await new ProjectLibrary(null, Path.Combine(_root, "Sessions"), null).InstallExampleAsync(
            new ExampleProjectText("en-US", "Example", "Examples",
                [new("Start", "Click Start", "Opens."), new("Search", "Type", "Finds."), new("Open", "Click Open", "Opens.")]));
        var step = project.Manifest.Steps[0];
        var saved = await ProjectManifestStore.SaveProjectStepFramingAsync(project, step,
            step with { IsFramed = !step.IsFramed, FramingTightness = 4 });
        var stored = Assert.Single(saved!.Saved.Steps, item => item.Id == step.Id);
        Assert.Equal((!step.IsFramed, 4), (stored.IsFramed, stored.FramingTightness));
        // The step as first shown no longer matches the stored framing, so its edit is refused.
        Assert.Null(await ProjectManifestStore.SaveProjectStepFramingAsync(project with { Manifest = saved.Saved }, step,
            step with { FramingTightness = 2 }));
    }

    [Fact]
    public void ClipEdgesMoveInsideTheRecordingAndKeepAMinimumLength()
    {
        // Splitting at 4 gives a first clip of 0–4. The third Resize argument moves the chosen
        // edge by that amount.
        var clips = RecordingVideoClips.Original(10).Split(4, 10, null, out _);
        var first = clips.Items[0].Id;
        // Moving the end by 3 gives 4 + 3 = 7.
        Assert.Equal(7, clips.Resize(first, false, 3, 10)!.Items.Single(clip => clip.Id == first).End, 3);
        // Moving the start by −5 stops at the recording's start, 0.
        Assert.Equal(0, clips.Resize(first, true, -5, 10)!.Items[0].Start);
        // Moving the start by 9 would pass the end at 4, so it stops at 3.9 and keeps a length of
        // 0.1.
        Assert.Equal(3.9, clips.Resize(first, true, 9, 10)!.Items[0].Start, 3);
        // An unknown clip id gives null.
        Assert.Null(clips.Resize(Guid.NewGuid(), true, 1, 10));
        Assert.True(clips.HasRetainedTimeline(10, default, null, 0));
        Assert.False(RecordingVideoClips.Empty.HasRetainedTimeline(10, default, null, 0));
    }
}
