using System.Text.Json;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Tests.Integrations;
using ValteVik.Windows.Project;
using static ValteVik.Tests.Intelligence.Sessions;

namespace ValteVik.Tests.AppVideo;

public sealed class VideoRunThroughTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("valtevik-runthrough-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task RecognizedCaptionsArePublishedAsReady()
    {
        // The recognizer reports success as Ready, the name the app checks before it shows them.
        var recording = Path.Combine(_root, "recording.mp4");
        await File.WriteAllBytesAsync(recording, new byte[64]);
        var status = await RecordingCaptionGeneration.GenerateAsync(recording, (_, _, _) =>
            Task.FromResult(new RecordingSpeechResult(CaptionGenerationStatus.Ready, [new(0.5, 2, " Open the file ")])));
        Assert.Equal(CaptionGenerationStatus.Ready, status);
        Assert.Equal("Open the file", Assert.Single((await RecordingCaptions.LoadAsync(recording)).SourceCues()).Text);
    }

    [Fact]
    public void SplitOutsideEveryClipIsRefused() =>
        Assert.Null(RecordingVideoClips.Original(10).Split(0.05, 10, null, out _));

    [Fact]
    public async Task LivePlanningEndsCompletedOrFallback()
    {
        var click = Step(ActionKind.Click, "Click File", 0, "File", "menuitem");
        var content = JsonSerializer.Serialize(new
        {
            protocolVersion = 1, documentTitle = "Open a file",
            steps = new object[] { new { id = click.Id, title = "Open the File menu", keep = true } }
        });
        var answers = true;
        using var server = new LocalServer(_ => answers
            ? new(200, new { choices = new[] { new { message = new { role = "assistant", content } } } })
            : new(500));
        var draft = Manifest(click) with { IsFinished = false };
        var configuration = new CloudIntelligenceConfiguration
        {
            Endpoint = new($"http://127.0.0.1:{server.Port}/v1"), ApiKey = "test-key", Model = "test-model"
        };
        using var planner = new LiveCloudDocumentPlanner(draft.Id, (_, _, _) => Task.FromResult(true),
            new CloudDocumentPlanner(null, null, new CloudDiagnostics(Path.Combine(_root, "cloud.json"))), TimeSpan.Zero);

        await planner.ScheduleAsync(draft, configuration, new IntelligencePreferences());
        Assert.Equal(LiveCloudPlanningState.Completed, planner.State);
        answers = false;
        await planner.ScheduleAsync(draft, configuration, new IntelligencePreferences());
        Assert.Equal(LiveCloudPlanningState.Fallback, planner.State);
    }
}
