using System.IO;

namespace BelreVia.Metro
{
    public static class DirectoryExtensions
    {
        /// <summary>Copies a folder with all its files and subfolders to target (created when missing).</summary>
        public static void Copy(this string sourceDir, string targetDir, bool overwrite)
        {
            Directory.CreateDirectory(targetDir);
            foreach (var file in Directory.GetFiles(sourceDir))
                File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), overwrite);
            foreach (var dir in Directory.GetDirectories(sourceDir))
                dir.Copy(Path.Combine(targetDir, Path.GetFileName(dir)), overwrite);
        }
    }
}
