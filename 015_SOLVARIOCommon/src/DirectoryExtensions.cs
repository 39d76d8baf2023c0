/*
 * Helpers for directory and file paths: splitting a path into its parts, copying a whole directory
 * tree, and finding a free numbered name such as name_1 when a file or folder already exists. The
 * free-name search escapes curly braces, adds the "_{0}" pattern, then probes the disk with an
 * exponential and then a binary search. Paths inside the tree are made relative with
 * PathExtensions.GetRelativePathToDir.
 */
using System.IO;

namespace SOLVARIO.Common
{
  public static class DirectoryExtensions
  {
    public static string[] GetDirectoryStructure(this string path)
    {
      // RemoveEmptyEntries drops the empty parts from leading, trailing or doubled separators, so
      // a path like \a\\b\ gives just a and b.
      return path.Split(new[] {Path.DirectorySeparatorChar}, System.StringSplitOptions.RemoveEmptyEntries);
    }

      public static void Copy(string sourceDirectoryPath, string destDirectoryPath, bool overwrite)
      {
          if (!Directory.Exists(destDirectoryPath))
          {
              Directory.CreateDirectory(destDirectoryPath);
          }
         
          // Every subdirectory at every depth is recreated before any file is copied, so each
          // File.Copy target folder already exists and empty source folders are reproduced too.
          var subDirs = Directory.GetDirectories(sourceDirectoryPath, "*", SearchOption.AllDirectories);
          foreach (var subDir in subDirs)
          {
              var relativePath = PathExtensions.GetRelativePathToDir(subDir, sourceDirectoryPath);
              Directory.CreateDirectory(Path.Combine(destDirectoryPath, relativePath));
          }

          var dirs = Directory.GetFiles(sourceDirectoryPath, "*.*", SearchOption.AllDirectories);
          foreach (var file in dirs)
          {
              var relativePath = PathExtensions.GetRelativePathToDir(file, sourceDirectoryPath);
              // With overwrite false, File.Copy throws when the target file already exists.
              File.Copy(file, Path.Combine(destDirectoryPath, relativePath), overwrite);
          }
      }

      public static string CreateDirectoryInUniqWay(this string path)
      {
          path = NextAvailableDirectoryName(path);

          if (!Directory.Exists(path))
              Directory.CreateDirectory(path);

          // The returned path ends with a separator, so callers can append file names to it
          // directly.
          path = path + Path.DirectorySeparatorChar;

          return path;
      }

      public static string NextAvailableFileName(this string fileName)
      {
          if (!File.Exists(fileName)) return fileName;

          // Braces are doubled so string.Format keeps them as literal text and only the added {0}
          // is replaced.
          fileName = fileName.Replace("{", "{{").Replace("}", "}}"); // escape any curly braces

          // The index goes before the extension: when report.txt is taken, the pattern becomes
          // report_{0}.txt.
          if (Path.HasExtension(fileName))
              return GetNextFilename(fileName.Insert(fileName.LastIndexOf(Path.GetExtension(fileName)), numberPattern));

          return GetNextFilename(fileName + numberPattern);
      }

      private static string GetNextFilename(string pattern)
      {
          string tmp = string.Format(pattern, 1);
          // A pattern without a {0} placeholder formats to itself, and that is rejected.
          if (tmp == pattern)
              throw new System.ArgumentException("The pattern must include an index place-holder", "pattern");

          if (!File.Exists(tmp))
              return tmp; // short-circuit if no matches

          int min = 1, max = 2; // min is inclusive, max is exclusive/untested

          // Doubling max finds an index that does not exist, while min always holds an index known
          // to exist.
          while (File.Exists(string.Format(pattern, max)))
          {
              min = max;
              max *= 2;
          }

          // Binary search between an existing min and a missing max until they are adjacent; with
          // _1 to _5 taken, probing gives min 4 and max 8, pivot 6 is missing so max becomes 6,
          // pivot 5 exists so min becomes 5, and _6 is returned.
          while (max != min + 1)
          {
              int pivot = (max + min) / 2;
              if (File.Exists(string.Format(pattern, pivot)))
                  min = pivot;
              else
                  max = pivot;
          }

          return string.Format(pattern, max);
      }

      private static string numberPattern = "_{0}";


      public static string NextAvailableDirectoryName(this string path)
      {
          if (!Directory.Exists(path)) return path;

          return GetNextDirectoryName(path.Replace("{", "{{").Replace("}", "}}") + numberPattern);
      }

      /// <summary>
      /// Same search as GetNextFilename, but it checks directories instead of files.
      /// </summary>
      private static string GetNextDirectoryName(string pattern)
      {
          string tmp = string.Format(pattern, 1);
          if (tmp == pattern)
              throw new System.ArgumentException("The pattern must include an index place-holder", "pattern");

          if (!Directory.Exists(tmp))
              return tmp; // short-circuit if no matches

          int min = 1, max = 2; // min is inclusive, max is exclusive/untested

          while (Directory.Exists(string.Format(pattern, max)))
          {
              min = max;
              max *= 2;
          }

          while (max != min + 1)
          {
              int pivot = (max + min) / 2;
              if (Directory.Exists(string.Format(pattern, pivot)))
                  min = pivot;
              else
                  max = pivot;
          }

          return string.Format(pattern, max);
      }
    
    public static string[] GetListOfFoldersAndFiles(string directoryPath)
    {
      var list = new System.Collections.Generic.List<string>();
      // Only the top level is listed: folder names first, then file names, each relative to
      // directoryPath.
      var pathToFilesInFolders = Directory.GetDirectories(directoryPath, "*", SearchOption.TopDirectoryOnly);

      foreach (var pathToFile in pathToFilesInFolders)
      {
        var relativePath = PathExtensions.GetRelativePathToDir(pathToFile, directoryPath);
        list.Add(relativePath);
      }

      var files = Directory.GetFiles(directoryPath, "*.*", SearchOption.TopDirectoryOnly);

      foreach (var pathToFile in files)
      {
        var relativePath = PathExtensions.GetRelativePathToDir(pathToFile, directoryPath);
        list.Add(relativePath);
      }

      return list.ToArray();
    }
  }
}
