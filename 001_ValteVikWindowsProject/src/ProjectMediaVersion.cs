/*
 * Uses a file's length and UTC write time as a cheap version stamp. It returns null for a missing
 * file, a link, a reparse point, or a file whose folder is a reparse point.
 */
namespace ValteVik.Windows.Project;

public readonly record struct ProjectMediaVersion(long Length, DateTime LastWriteTimeUtc)
{
    public static ProjectMediaVersion? Read(string path)
    {
        var file = new FileInfo(path);
        return file.Exists && file.LinkTarget is null &&
               !file.Attributes.HasFlag(FileAttributes.ReparsePoint) &&
               (file.Directory is not { } directory ||
                !directory.Attributes.HasFlag(FileAttributes.ReparsePoint))
            ? new ProjectMediaVersion(file.Length, file.LastWriteTimeUtc)
            : null;
    }
}
