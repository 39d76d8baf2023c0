/*
 * Names four stages of a Google Drive upload, from Preparing to Confirming.
 */
namespace ValteVik.Windows.Integrations;

public enum GoogleDriveUploadPhase
{
    Preparing,
    Connecting,
    Uploading,
    Confirming,
}
