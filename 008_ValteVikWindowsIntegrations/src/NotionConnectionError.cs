/*
 * Lists the ways a Notion connection, reply or publish can fail. Each later member is an alias of
 * an earlier value, so aliases cannot be told apart from their targets.
 */
namespace ValteVik.Windows.Integrations;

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
    // The names the app's messages use for the errors above.
    DestinationMissing = UnsafeUrl,
    DestinationInaccessible = Http,
    DestinationChanged = ReplyTargetChanged,
    InvalidResponse = Response,
    PublishUncertain = Uncertain,
    ReplyDraftTooLarge = TooLarge,
    ReplyTargetDiffers = ReplyTargetChanged,
    TutorialDestinationDiffers = TutorialDestinationChanged,
    /// <summary>
    /// This member and UnsafeReplyContent both equal ReplyUnavailable, as DestinationChanged and
    /// ReplyTargetDiffers both equal ReplyTargetChanged.
    /// </summary>
    UnsafeCommentTarget = ReplyUnavailable,
    UnsafeReplyContent = ReplyUnavailable,
}
