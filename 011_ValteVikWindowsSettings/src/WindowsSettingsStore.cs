/*
 * Defines secret update kinds and an interface to check, read and save one secret value.
 */
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Settings;

public enum SecretUpdateKind
{
    Preserve,
    Replace,
    Delete
}

public interface ISecretValueStore
{
    bool Exists();
    string Read();
    void Save(string value);
}
