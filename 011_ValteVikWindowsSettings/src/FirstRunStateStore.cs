/*
 * Records that the introduction was shown by creating an empty marker file under the storage root;
 * the file's existence is the whole state, and nothing is ever written into it.
 */
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Settings;

public sealed class FirstRunStateStore
{
    private readonly string _path;

    public FirstRunStateStore(string? root = null) =>
        _path = Path.Combine(root ?? AppStoragePaths.Root, "onboarding-seen");

    public bool HasSeenIntroduction => File.Exists(_path);

    public void MarkIntroductionSeen()
    {
        if (HasSeenIntroduction) return;

        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        using var created = new FileStream(_path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
    }
}
