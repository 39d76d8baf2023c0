using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using static ValteVik.Tests.Intelligence.Sessions;

namespace ValteVik.Tests.Intelligence;

public sealed class CloudDocumentPlannerTests : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _directory = Directory.CreateTempSubdirectory("valtevik-cloud").FullName;
    private readonly Uri _endpoint;
    private string? _body;
    private string? _authorization;

    public CloudDocumentPlannerTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _endpoint = new Uri($"http://127.0.0.1:{port}/v1");
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
    }

    private void Answer(Func<string, string?> reply) => _ = Task.Run(async () =>
    {
        var context = await _listener.GetContextAsync();
        using (var reader = new StreamReader(context.Request.InputStream))
            _body = await reader.ReadToEndAsync();
        _authorization = context.Request.Headers["Authorization"];
        if (reply(context.Request.Url!.AbsolutePath) is not { } text)
            return; // never answers
        var bytes = Encoding.UTF8.GetBytes(text);
        context.Response.ContentType = "application/json";
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    });

    private static string Completion(string content) =>
        JsonSerializer.Serialize(new { choices = new[] { new { message = new { role = "assistant", content } } } });

    private async Task<(CloudPlanningResult Result, CloudDiagnosticsSnapshot Diagnostics)> RegenerateAsync(
        SessionManifest manifest, TimeSpan? timeout = null)
    {
        var diagnostics = new CloudDiagnostics(Path.Combine(_directory, "cloud.json"));
        var planner = new CloudDocumentPlanner(null, null, diagnostics);
        var configuration = new CloudIntelligenceConfiguration
        {
            Endpoint = _endpoint, ApiKey = "test-key", Model = "test-model",
            PlanningTimeout = timeout ?? TimeSpan.FromSeconds(10)
        };
        var result = await planner.RegenerateAsync(manifest, configuration, new IntelligencePreferences(), correctionLanguage: "en");
        return (result, diagnostics.Snapshot());
    }

    [Fact]
    public async Task Good_answer_is_applied()
    {
        var click = Step(ActionKind.Click, "Click File", 0, "File", "menuitem");
        var save = Step(ActionKind.Click, "Click Save", 2, "Save", "menuitem");
        var content = JsonSerializer.Serialize(new
        {
            protocolVersion = 1,
            documentTitle = "Save a note",
            steps = new object[]
            {
                new { id = save.Id, title = "Choose Save", caption = "Saves the note.", keep = true },
                new { id = click.Id, title = "Open the File menu", keep = true }
            }
        });
        string? path = null;
        Answer(requested => { path = requested; return Completion(content); });

        var (result, diagnostics) = await RegenerateAsync(Manifest(click, save));

        Assert.Equal("/v1/chat/completions", path);
        Assert.Equal("Bearer test-key", _authorization);
        Assert.Contains(click.Id.ToString(), _body);
        Assert.Equal(CloudPlanningDisposition.Applied, result.Disposition);
        Assert.Equal(CloudPlanningStatus.CloudApplied, result.Status);
        Assert.Equal("Save a note", result.Session.Name);
        Assert.Equal(["Choose Save", "Open the File menu"], result.Session.Steps.Select(step => step.Title));
        Assert.Equal("Saves the note.", result.Session.Steps[0].Caption);
        Assert.Equal(IntelligenceSource.Cloud, result.Session.Steps[0].Intelligence?.Source);
        Assert.Equal(CloudRequestOutcome.Succeeded, Assert.Single(diagnostics.Entries).Outcome);
        Assert.Equal(1, diagnostics.Planning.Succeeded);
    }

    [Fact]
    public async Task Malformed_answer_and_timeout_fall_back_to_the_local_draft()
    {
        var manifest = Manifest(Step(ActionKind.Click, "Click File", 0, "File", "menuitem"));
        Answer(_ => Completion("this is not json"));
        var (malformed, _) = await RegenerateAsync(manifest);
        Answer(_ => null);
        var (late, diagnostics) = await RegenerateAsync(manifest, TimeSpan.FromMilliseconds(300));

        foreach (var result in new[] { malformed, late })
        {
            Assert.Equal(CloudPlanningDisposition.Fallback, result.Disposition);
            Assert.Equal(CloudPlanningStatus.LocalFallback, result.Status);
            Assert.Equal("Follow the screenshot and Click File.", result.Session.Steps[0].Caption);
        }
        Assert.Equal([CloudRequestOutcome.InvalidResponse, CloudRequestOutcome.TimedOut],
            diagnostics.Entries.Select(entry => entry.Outcome));
        Assert.Equal(2, diagnostics.Planning.Failed);
    }

    [Fact]
    public async Task Live_planner_falls_back_when_its_caller_cancels()
    {
        var manifest = Manifest(Step(ActionKind.Click, "Click File", 0, "File", "menuitem")) with { IsFinished = false };
        var configuration = new CloudIntelligenceConfiguration { Endpoint = _endpoint, ApiKey = "test-key", Model = "test-model" };
        using var planner = new LiveCloudDocumentPlanner(manifest.Id, (_, _, _) => Task.FromResult(true),
            debounce: TimeSpan.FromMinutes(1));
        using var cancellation = new CancellationTokenSource();

        var pending = planner.ScheduleAsync(manifest, configuration, new IntelligencePreferences(), cancellation.Token);
        cancellation.Cancel();
        await pending;

        Assert.Equal(LiveCloudPlanningState.Fallback, planner.State);
    }

    public void Dispose()
    {
        _listener.Close();
        Directory.Delete(_directory, true);
    }
}
