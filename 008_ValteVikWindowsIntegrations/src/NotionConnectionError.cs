namespace ValteVik.Windows.Integrations;

/// <summary>
/// Failure kinds a note-service connection or reply can report.
/// </summary>
public enum NotionConnectionError
{
    Unavailable,
    Authorization,
    Response,
    UnsafeUrl,
    Disconnected,
    AccountChanged,
    Busy,
    Http,
    Uncertain,
    TooLarge,
    ReplyTargetChanged,
    ReplyUnavailable,
    TutorialUnavailable,
    TutorialDestinationChanged,
}
