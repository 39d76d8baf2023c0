/*
 * Turns a Notion connection failure into user-facing text by picking a resource key for its error
 * kind and calling the supplied text lookup with that key and its format arguments. Only the
 * inaccessible-destination case passes an argument, which is the HTTP status code.
 */
using System.Net;
using ValteVik.Windows.Integrations;

namespace ValteVik.Windows;

internal static class NotionPresentation
{
    /// <summary>
    /// The screenshotReply flag only matters for PublishUncertain, where it picks the reply wording
    /// over the tutorial wording. A missing status code is passed as 0, and any unlisted error kind
    /// gets the generic unavailable key.
    /// </summary>
    internal static string ErrorText(NotionConnectionException error, Func<string, object[], string> text, bool screenshotReply = false)
        => error.Error switch
        {
            NotionConnectionError.Authorization => text("NotionErrorAuthorization", []),
            NotionConnectionError.DestinationMissing => text("NotionErrorUnsafeUrl", []),
            NotionConnectionError.Disconnected => text("NotionErrorDisconnected", []),
            NotionConnectionError.AccountChanged => text("NotionErrorAccountChanged", []),
            NotionConnectionError.Busy => text("NotionErrorBusy", []),
            NotionConnectionError.InvalidResponse => text("NotionErrorResponse", []),
            NotionConnectionError.PublishUncertain => text(screenshotReply ? "NotionReplyUncertain" : "NotionTutorialUncertain", []),
            NotionConnectionError.ReplyDraftTooLarge => text("NotionReplyTooLarge", []),
            NotionConnectionError.ReplyTargetDiffers => text("NotionReplyTargetChanged", []),
            NotionConnectionError.TutorialDestinationDiffers => text("NotionTutorialDestinationChanged", []),
            NotionConnectionError.UnsafeCommentTarget or NotionConnectionError.UnsafeReplyContent => text("NotionReplyUnavailable", []),
            NotionConnectionError.DestinationInaccessible => text("NotionErrorHttp", [error.StatusCode.GetValueOrDefault()]),
            _ => text("NotionErrorUnavailable", []),
        };
}
