/*
 * Stores the library's list or grid view as a single word in a file. Saves write a temporary file
 * in the same directory and move it over the target, so a reader sees either the old word or the
 * new one.
 */
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Settings;

public sealed class LibraryViewPreference
{
    private readonly string _path;

    public LibraryViewPreference(string? root = null) =>
        _path = Path.Combine(root ?? AppStoragePaths.Root, "library-view");

    public LibraryViewMode Load()
    {
        try
        {
            // Only the exact text "list" gives List; anything else, including a trailing newline,
            // gives Grid. A missing file raises an IOException and also falls back to Grid.
            return File.ReadAllText(_path) == "list" ? LibraryViewMode.List : LibraryViewMode.Grid;
        }
        catch (IOException)
        {
            return LibraryViewMode.Grid;
        }
        catch (UnauthorizedAccessException)
        {
            return LibraryViewMode.Grid;
        }
    }

    public void Save(LibraryViewMode mode)
    {
        var directory = Path.GetDirectoryName(_path)!;
        Directory.CreateDirectory(directory);
        var temporary = Path.Combine(directory, $".library-view-{Guid.NewGuid():N}.saving");
        try
        {
            File.WriteAllText(temporary, mode == LibraryViewMode.List ? "list" : "grid");
            File.Move(temporary, _path, overwrite: true);
        }
        finally
        {
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }
}
