/*
 * Opens files and folders, or selects a file in Explorer, by handing paths to the Windows shell.
 * Each method checks that the target exists first and reports the result as a bool.
 * RevealInExplorer falls back to opening the parent folder when the file is missing, and every
 * launch goes through TryStart.
 */
using System.ComponentModel;
using System.Diagnostics;
using ValteVik.Core.Services;

namespace ValteVik.Infrastructure;

/// <summary>
/// Launches files and folders through the Windows shell.
/// </summary>
public sealed class WindowsFileShellService : IFileShellService
{
    public bool OpenFile(string path)
    {
        return File.Exists(path) && TryStart(path, arguments: null);
    }

    public bool RevealInExplorer(string path)
    {
        if (!File.Exists(path))
        {
            string? parentDirectory = Path.GetDirectoryName(path);
            return parentDirectory is not null && OpenFolder(parentDirectory);
        }

        // The quotes keep a path that contains spaces together as a single argument to Explorer's
        // /select switch.
        return TryStart("explorer.exe", $"/select,\"{path}\"");
    }

    public bool OpenFolder(string path)
    {
        if (!Directory.Exists(path))
        {
            return false;
        }

        return TryStart(path, arguments: null);
    }

    private static bool TryStart(string fileName, string? arguments)
    {
        // Only launch failures become false; any other exception still reaches the caller.
        try
        {
            using Process? process = Process.Start(new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments ?? string.Empty,
                UseShellExecute = true,
            });

            // A null process is also reported as failure.
            return process is not null;
        }
        catch (Exception exception) when (
            exception is InvalidOperationException or Win32Exception)
        {
            return false;
        }
    }
}
