using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SOLVARIO.Common
{
    public static class PathExtensions
    {
        private static string _folderCounterPrefix = "-fld-";

        public static string GetRelativePathToFile(this string originalPath, string relativeToFile)
        {
            var originalUri = new Uri(originalPath);
            var relativeToUri = new Uri(relativeToFile);

            // MakeRelativeUri escapes characters such as spaces as %20, so the result is unescaped
            // and its slashes turned into the platform separator.
            return Uri.UnescapeDataString(relativeToUri.MakeRelativeUri(originalUri).ToString().Replace("/", Path.DirectorySeparatorChar.ToString()));
        }

        /// <summary>
        /// This works if relative is a directory
        /// Note: at the end of the relativeToDir is should contain "\" otherwise the return value will have a "..\"
        /// </summary>
        /// <param name="originalPath"></param>
        /// <param name="relativeToDir"></param>
        /// <returns></returns>
        public static string GetRelativePathToDir(this string originalPath, string relativeToDir)
        {
            var originalUri = new Uri(originalPath);
            // A Uri without a trailing separator treats its last segment as a file. The result
            // would then climb one level too many, like "..\dir\file".
            if (!relativeToDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                relativeToDir = relativeToDir + Path.DirectorySeparatorChar;
            var relativeToUri = new Uri(relativeToDir);

            return Uri.UnescapeDataString(relativeToUri.MakeRelativeUri(originalUri).ToString().Replace("/", Path.DirectorySeparatorChar.ToString()));
        }

        /// <summary>
        /// DEPRECATED
        /// Note: #1 at the end of the relativeToDir is should contain "\" otherwise the return value will have a "..\"
        /// #2 At the end of the relativeToDir should be not double "\\" otherwise it will produce error
        /// </summary>
        /// <param name="originalPath"></param>
        /// <param name="relativeToDir"></param>
        /// <param name="backslash"></param>
        /// <returns></returns>
        [Obsolete]
        public static string GetRelativePathToDir(this string originalPath, string relativeToDir, bool backslash)
        {
            var ch = backslash ? '\\' : '/';

            var originalUri = new Uri(originalPath);
            if (!relativeToDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                relativeToDir = relativeToDir + Path.DirectorySeparatorChar;
            var relativeToUri = new Uri(relativeToDir);

            return Uri.UnescapeDataString(relativeToUri.MakeRelativeUri(originalUri).ToString().Replace('/', ch));
        }

        public static string EscapePath(this string path)
        {
            // Every character that is invalid in a file name is removed, not replaced. For
            // example, "a:b?c" becomes "abc". The regex is rebuilt on each call.
            var r = new Regex(string.Format("[{0}]",
                                            Regex.Escape(new string(Path.GetInvalidFileNameChars())))
                            , RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            return r.Replace(path, "");
        }

        public static string EscapePathForSharePoint(this string path)
        {
            var r = new Regex(string.Format("[{0}]",
                                            Regex.Escape("#%*:<>?/|"))
                            , RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            // Also strips the SharePoint-unsafe characters and trims surrounding spaces.
            return r.Replace(EscapePath(path), "").Trim();
        }

        private static int _folderCounter = 0;

        public static string NormalizeForFolderName(this string path)
        {
            path = EscapePath(path);

            // A name longer than 20 characters is cut to 20 and given a process-wide counter
            // suffix. For example, the second long name becomes "first20chars...-fld-2". A name
            // that already holds the prefix is left alone, so it isn't suffixed twice. The counter
            // is static and is not guarded for concurrent use.
            if (path.Length > 20 && !path.Contains(_folderCounterPrefix))
            {
                _folderCounter ++;


                path = path.Substring(0, 20) + _folderCounterPrefix + _folderCounter;
            }

            return path;
        }

        public static string NormalizeForFileName(this string path)
        {
            path = EscapePath(path);

            return path;
        }

    }
}
