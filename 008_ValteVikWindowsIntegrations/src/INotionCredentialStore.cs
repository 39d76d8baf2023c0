/*
 * Loads, saves and removes one Notion credential; Load can return null.
 */
namespace ValteVik.Windows.Integrations;

interface INotionCredentialStore
{
    NotionCredentials? Load();
    void Save(NotionCredentials value);
    void Remove();
}
