/*
 * Three IOException types with fixed messages cover a reply too large for Google Docs conversion,
 * reply sources that changed before delivery, and a save destination that changed before saving.
 */
using System.IO;

namespace ValteVik.Windows.Export;

public sealed class ScreenshotReplyDocumentTooLargeException : IOException
{
    public ScreenshotReplyDocumentTooLargeException() : base("The screenshot reply exceeds the Google Docs conversion size limit.") { }
}

public sealed class ScreenshotReplyDeliveryChangedException : IOException
{
    public ScreenshotReplyDeliveryChangedException() : base("The screenshot reply changed before delivery.") { }
}

public sealed class ScreenshotReplyDestinationChangedException : IOException
{
    public ScreenshotReplyDestinationChangedException() : base("The selected destination changed before saving.") { }
}
