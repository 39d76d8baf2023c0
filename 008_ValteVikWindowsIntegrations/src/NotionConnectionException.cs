namespace ValteVik.Windows.Integrations;

/// <summary>Reports why a Notion connection, listing or publication could not be completed.</summary>
public sealed class NotionConnectionException(
    NotionConnectionError error,
    int? statusCode = null)
    : Exception(error.ToString())
{
    public NotionConnectionError Error { get; } = error;
    /// <summary>The HTTP status behind an Http error; null for every other error.</summary>
    public int? StatusCode { get; } = statusCode;
}
