/*
 * Turns an exception from a recording export into the status-bar text. Each known change or
 * unavailability exception maps to a fixed localized message with no exception details. Any other
 * error gets the caller's fallback text followed by the exception message.
 */
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    string RecordingExportFailure(Exception error, string fallback)
    {
        // The editor-changed and narration-source-changed cases share one message.
        if (error is RecordingExportEditorChangedException or BrowserNarrationSourceChangedException)
            return LicenseText("RecordingExportEditorChanged");
        if (error is BrowserNarrationUnavailableException)
            return LicenseText("BrowserTutorialNarrationUnavailable");
        if (error is RecordingExportSourceChangedException)
            return LicenseText("RecordingExportSourceChanged");
        if (error is ProjectFileContentChangedException)
            return LicenseText("VideoOriginalSourceChanged");
        if (error is RecordingMediaChangedException)
            return LicenseText("VideoMediaSourceChanged");
        if (error is RecordingTimelineAttachmentUnavailableException)
            return LicenseText("RecordingTimelineAttachmentUnavailable");
        // For example, an IOException with the fallback "ExportOriginalVideoFailed" yields that
        // localized text, a space, and the IOException's message.
        return error is RecordingExportDestinationChangedException
            ? LicenseText("RecordingExportDestinationChanged")
            : LicenseText(fallback) + " " + error.Message;
    }
}
