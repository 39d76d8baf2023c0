using System.Diagnostics;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

/// <summary>What the caller may do with a planning result.</summary>
public enum CloudPlanningDisposition { Applied, Fallback, SourceChanged }

/// <summary>
/// Sends the request IntelligenceRequestBuilder builds to the configured OpenAI-compatible
/// endpoint (chat completions, JSON reply) and applies the answer with IntelligenceResponseApplier.
/// Any failure gives the local draft as a fallback; each attempt is recorded in the diagnostics.
/// </summary>
public sealed class CloudDocumentPlanner
{
    /// <summary>
    /// The reply schema spelled out here has to stay in step with IntelligenceResponse, which the
    /// answer is deserialized into.
    /// </summary>
    private const string Instructions =
        "You edit step-by-step software guides. The user message is a JSON request with steps captured from a recording. " +
        "Reply with one JSON object only: {\"protocolVersion\":1,\"documentTitle\":string,\"steps\":[{\"id\":step id,\"title\":string," +
        "\"caption\":string,\"keep\":bool,\"confidence\":0..1,\"reason\":string,\"actionTarget\":string,\"observedResult\":string," +
        "\"flowRelation\":{\"kind\":string,\"relatedStepID\":step id}|null,\"evidenceSources\":[string]}]}. " +
        "List the steps in the order a reader should follow, write in preferences.outputLanguage, and never invent typed content.";

    /// <summary>
    /// No client-wide timeout, because every call sets its own limit through Linked. The HttpClient
    /// default of 100 seconds would otherwise cut planning short.
    /// </summary>
    private static readonly HttpClient SharedClient = new() { Timeout = Timeout.InfiniteTimeSpan };
    private readonly HttpClient _client;
    private readonly TimeProvider _time;
    private readonly CloudDiagnostics? _diagnostics;

    public CloudDocumentPlanner(HttpClient? client = null, TimeProvider? time = null, CloudDiagnostics? diagnostics = null)
    {
        // A caller-supplied client keeps its own Timeout, which can end a call before the linked
        // limit does.
        _client = client ?? SharedClient;
        _time = time ?? TimeProvider.System;
        _diagnostics = diagnostics;
    }

    /// <summary>Refines a draft that the local planner already produced (live capture).</summary>
    public Task<CloudPlanningResult> RefineAsync(
        SessionManifest session, CloudIntelligenceConfiguration configuration,
        IntelligencePreferences preferences, CancellationToken cancellationToken = default) =>
        PlanAsync(session, session, configuration, preferences, null, cancellationToken);

    /// <summary>Refines a finished capture; null unless the cloud answer was applied.</summary>
    public async Task<CloudPlanningResult?> RefineFinalizedAsync(
        SessionManifest source, CloudIntelligenceConfiguration configuration,
        IntelligencePreferences preferences, CancellationToken cancellationToken = default)
    {
        var result = await RefineAsync(source, configuration, preferences, cancellationToken).ConfigureAwait(false);
        // Fallback and SourceChanged both come back as null.
        return result.Disposition == CloudPlanningDisposition.Applied ? result : null;
    }

    /// <summary>Plans the document again from scratch: local regeneration, then cloud refinement.</summary>
    public Task<CloudPlanningResult> RegenerateAsync(
        SessionManifest manifest, CloudIntelligenceConfiguration configuration,
        IntelligencePreferences preferences, CancellationToken cancellationToken = default,
        string? correctionLanguage = null) =>
        PlanAsync(manifest,
            new LocalDocumentPlanner().Regenerate(manifest, presentationLanguage: correctionLanguage).Session,
            configuration, preferences, correctionLanguage, cancellationToken);

    /// <summary>Checks the endpoint, key and model with GET {endpoint}/models/{model}.</summary>
    public async Task<CloudDiagnosticEntry> TestConnectionAsync(
        CloudIntelligenceConfiguration configuration, CancellationToken cancellationToken = default)
    {
        // Taken before validation, so the recorded duration covers every path.
        var started = _time.GetTimestamp();
        int? status = null;
        CloudRequestOutcome outcome;
        if (!IsValid(configuration))
            outcome = CloudRequestOutcome.InvalidConfiguration;
        else
        {
            // Fixed 30-second limit for the probe, which still ends early if the caller cancels.
            using var timeout = Linked(TimeSpan.FromSeconds(30), cancellationToken);
            try
            {
                // Escaping keeps a model name within one path segment: "org/model" becomes
                // "models/org%2Fmodel".
                using var request = new HttpRequestMessage(HttpMethod.Get, Address(configuration, "models/" + Uri.EscapeDataString(configuration.Model)));
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", configuration.ApiKey);
                using var response = await _client.SendAsync(request, timeout.Token).ConfigureAwait(false);
                status = (int)response.StatusCode;
                outcome = response.IsSuccessStatusCode ? CloudRequestOutcome.Succeeded : CloudRequestOutcome.Rejected;
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                outcome = CloudRequestOutcome.TimedOut;
            }
            catch (HttpRequestException)
            {
                outcome = CloudRequestOutcome.Unavailable;
            }
        }
        var entry = new CloudDiagnosticEntry(_time.GetUtcNow(), CloudOperation.Connection, outcome,
            (long)_time.GetElapsedTime(started).TotalMilliseconds, status);
        _diagnostics?.Record(entry);
        return entry;
    }

    private async Task<CloudPlanningResult> PlanAsync(
        SessionManifest source, SessionManifest localDraft, CloudIntelligenceConfiguration configuration,
        IntelligencePreferences preferences, string? language, CancellationToken cancellationToken)
    {
        var started = _time.GetTimestamp();
        int? status = null;
        // Empty until loaded, so a failure before that step reports zero samples.
        var samples = new Dictionary<Guid, CloudVisualSample>();
        CloudRequestOutcome outcome;
        SessionManifest? refined = null;
        if (!IsValid(configuration))
            outcome = CloudRequestOutcome.InvalidConfiguration;
        else
        {
            using var timeout = Linked(configuration.PlanningTimeout, cancellationToken);
            try
            {
                // The request is built from the local draft; source is used only to find
                // screenshots.
                var request = IntelligenceRequestBuilder.Build(localDraft, preferences);
                // Screenshot loading shares the same deadline as the HTTP call.
                samples = await CloudVisualSamples.LoadAsync(source, localDraft, request, configuration, timeout.Token).ConfigureAwait(false);
                using var message = new HttpRequestMessage(HttpMethod.Post, Address(configuration, "chat/completions"))
                {
                    Content = new StringContent(Body(request, configuration, samples), Encoding.UTF8, "application/json")
                };
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", configuration.ApiKey);
                using var response = await _client.SendAsync(message, timeout.Token).ConfigureAwait(false);
                status = (int)response.StatusCode;
                var text = await response.Content.ReadAsStringAsync(timeout.Token).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    outcome = CloudRequestOutcome.Rejected;
                else if (Answer(text) is not { } answer)
                    outcome = string.IsNullOrWhiteSpace(text) ? CloudRequestOutcome.EmptyResponse : CloudRequestOutcome.InvalidResponse;
                else if (string.IsNullOrWhiteSpace(answer))
                    outcome = CloudRequestOutcome.EmptyResponse;
                else
                {
                    // The screenshots are checked again after the reply. Any count mismatch with
                    // what was sent means the source changed, and the answer is dropped.
                    var current = await CloudVisualSamples.StillCurrentAsync(samples, timeout.Token).ConfigureAwait(false);
                    if (current.Count != samples.Count)
                        outcome = CloudRequestOutcome.SourceChanged;
                    else
                    {
                        var parsed = JsonSerializer.Deserialize<IntelligenceResponse>(answer, ManifestJson.Options)
                            ?? throw new InvalidDataException("The intelligence response is empty.");
                        // Only ids whose screenshots are still current reach the applier.
                        refined = IntelligenceResponseApplier.Apply(parsed, localDraft, language, current.Keys.ToHashSet());
                        outcome = CloudRequestOutcome.Succeeded;
                    }
                }
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                outcome = CloudRequestOutcome.TimedOut;
            }
            catch (HttpRequestException)
            {
                outcome = CloudRequestOutcome.Unavailable;
            }
            catch (Exception error) when (error is JsonException or InvalidDataException or NotSupportedException)
            {
                outcome = CloudRequestOutcome.InvalidResponse;
            }
        }
        _diagnostics?.Record(new CloudDiagnosticEntry(_time.GetUtcNow(), CloudOperation.Planning, outcome,
            (long)_time.GetElapsedTime(started).TotalMilliseconds, status, samples.Count));
        // Only recorded when at least one screenshot was loaded.
        if (samples.Count > 0)
            _diagnostics?.RecordVisualSamples(samples.Count);
        // refined stays null for every outcome except Succeeded.
        if (refined is null)
        {
            Trace.TraceWarning("Cloud document planning fell back to the local draft ({0}).", outcome);
            return new CloudPlanningResult(localDraft, CloudPlanningStatus.LocalFallback, outcome.ToString())
            {
                Disposition = outcome == CloudRequestOutcome.SourceChanged
                    ? CloudPlanningDisposition.SourceChanged
                    : CloudPlanningDisposition.Fallback
            };
        }
        return new CloudPlanningResult(refined, CloudPlanningStatus.CloudApplied, null)
        {
            VisualSourceChecks = samples.ToDictionary(sample => sample.Key,
                sample => sample.Value.IsMediaCurrent ?? (() => true))
        };
    }

    /// <summary>
    /// Requires an absolute http or https endpoint and a non-blank key and model; plain http is
    /// allowed.
    /// </summary>
    private static bool IsValid(CloudIntelligenceConfiguration configuration) =>
        configuration.Endpoint is { IsAbsoluteUri: true } endpoint
            && (endpoint.Scheme == Uri.UriSchemeHttps || endpoint.Scheme == Uri.UriSchemeHttp)
            && !string.IsNullOrWhiteSpace(configuration.ApiKey)
            && !string.IsNullOrWhiteSpace(configuration.Model);

    private static Uri Address(CloudIntelligenceConfiguration configuration, string path) =>
        new(new Uri(configuration.Endpoint.AbsoluteUri.TrimEnd('/') + "/"), path);

    private static CancellationTokenSource Linked(TimeSpan timeout, CancellationToken token)
    {
        var source = CancellationTokenSource.CreateLinkedTokenSource(token);
        // A zero or negative timeout sets no limit, leaving only the caller's token.
        if (timeout > TimeSpan.Zero)
            source.CancelAfter(timeout);
        return source;
    }

    private static string Body(IntelligenceRequest request, CloudIntelligenceConfiguration configuration,
        Dictionary<Guid, CloudVisualSample> samples)
    {
        // The request JSON goes first. Each screenshot follows, preceded by a text part naming its
        // step id so the model can pair them.
        var content = new JsonArray
        {
            new JsonObject { ["type"] = "text", ["text"] = JsonSerializer.Serialize(request, ManifestJson.Options) }
        };
        foreach (var (id, sample) in samples)
        {
            content.Add(new JsonObject { ["type"] = "text", ["text"] = $"Screenshot of step {id}" });
            content.Add(new JsonObject
            {
                ["type"] = "image_url",
                ["image_url"] = new JsonObject { ["url"] = "data:image/png;base64," + Convert.ToBase64String(sample.Png) }
            });
        }
        return new JsonObject
        {
            ["model"] = configuration.Model,
            ["response_format"] = new JsonObject { ["type"] = "json_object" },
            ["messages"] = new JsonArray
            {
                new JsonObject { ["role"] = "system", ["content"] = Instructions },
                new JsonObject { ["role"] = "user", ["content"] = content }
            }
        }.ToJsonString();
    }

    /// <summary>choices[0].message.content, or null when the reply is not a chat completion.</summary>
    private static string? Answer(string text)
    {
        try
        {
            // Missing members yield null through the chain. Wrong shapes or a non-string content
            // throw InvalidOperationException, which also reads as null.
            return JsonNode.Parse(text)?["choices"]?[0]?["message"]?["content"]?.GetValue<string>();
        }
        catch (Exception error) when (error is JsonException or InvalidOperationException)
        {
            return null;
        }
    }
}
