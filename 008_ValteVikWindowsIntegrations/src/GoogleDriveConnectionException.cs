namespace ValteVik.Windows.Integrations;

/// <summary>Reports why a Google Drive connection could not be completed.</summary>
public sealed class GoogleDriveConnectionException(
    GoogleDriveConnectionError error,
    int? statusCode = null)
    : Exception(error.ToString())
{
    public GoogleDriveConnectionError Error { get; } = error;
    /// <summary>
    /// StatusCode is null unless a caller passes one; the message is always the Error name.
    /// </summary>
    public int? StatusCode { get; } = statusCode;
}
