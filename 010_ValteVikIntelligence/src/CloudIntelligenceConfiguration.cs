/*
 * Settings for cloud requests. Endpoint, key and model must be set; visual analysis is off and the
 * planning timeout is 120 seconds unless set otherwise.
 */
namespace ValteVik.Intelligence;

public sealed record CloudIntelligenceConfiguration
{
    public required Uri Endpoint { init; get; }
    public required string ApiKey { init; get; }
    public required string Model { init; get; }
    public bool AllowsVisualAnalysis { init; get; }
    public CloudVisualSampleLoader? LoadVisualSample { init; get; }
    public TimeSpan PlanningTimeout { init; get; } = TimeSpan.FromSeconds(120);
    public CancellationToken PreferencesLifetime { init; get; }
}
