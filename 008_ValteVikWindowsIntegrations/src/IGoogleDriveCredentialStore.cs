/*
 * Loads, saves and removes one Google Drive credential; Load can return null.
 */
namespace ValteVik.Windows.Integrations;

interface IGoogleDriveCredentialStore
{
    GoogleDriveCredential? Load();
    void Save(GoogleDriveCredential value);
    void Remove();
}
