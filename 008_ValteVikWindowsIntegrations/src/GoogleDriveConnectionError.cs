namespace ValteVik.Windows.Integrations;

/// <summary>
/// Failure kinds a document-service connection or upload can report.
/// </summary>
public enum GoogleDriveConnectionError
{
    Unavailable,
    Configuration,
    NotConnected,
    Authorization,
    Denied,
    Callback,
    Response,
    Http,
    Expired,
    AccountChanged,
    Busy,
    UnsafeUploadUrl,
    Duplicate,
    DocumentUnconfirmed,
    DocumentUnavailable,
    FileUnavailable,
}
