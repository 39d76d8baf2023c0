/*
 * Lists the ways a Google Drive connection or upload can fail. Each later member is an alias
 * holding an earlier member's value, so an alias and its target are the same value at run time.
 */
namespace ValteVik.Windows.Integrations;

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
    InvalidResumeOffset,
    // The names the app's messages use for the errors above.
    MissingConfiguration = Configuration,
    CallbackFailed = Callback,
    ApiFailed = Http,
    UploadUrlUnavailable = UnsafeUploadUrl,
    DuplicateName = Duplicate,
    TutorialUnavailable = FileUnavailable,
    DocumentNotUploaded = DocumentUnconfirmed,
    InvalidResponse = Response,
    Unknown = Unavailable,
}
