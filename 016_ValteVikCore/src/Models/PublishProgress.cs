namespace ValteVik.Core.Models;

/// <summary>
/// General-purpose progress/state object.
/// </summary>
public sealed record PublishProgress(
    int Completed,
    int Total,
    string Stage);
