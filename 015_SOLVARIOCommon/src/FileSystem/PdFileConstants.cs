/*
 * Holds the file-name, extension and version values for the three document kinds (Article, Manual,
 * Workspace) and for the app-data file. Each kind keeps its literal extension and Version in
 * nested per-version classes. Its "current", "all" and "supported" lists are built from those
 * nested values when the type initializes. The top-level AllExt joins only the Article, Manual and
 * Workspace lists. PdFileSystemProvider uses these lists to decide whether a path is a document
 * file at all.
 */
namespace SOLVARIO.Common.FileSystem
{
    using System;
    using System.Linq;

    public class PdFileConstants
    {
        /// <summary>
        /// Name of the zip entry that PdFileSystemProvider serializes document metadata into and
        /// reads it back from.
        /// </summary>
        public static string MetadataFileName = "metadata.xml";

        /// <summary>
        /// PdFileSystemProvider.GetMetadata rejects any path whose extension is not in this array.
        /// The check is an exact, case-sensitive match, so ".SSA" does not match ".ssa". AppData
        /// extensions are not included.
        /// </summary>
        public static string[] AllExt = Article.AllExt
            .Concat(Manual.AllExt).Concat(Workspace.AllExt).ToArray();

        public static class Article
        {
            #region Functional

            /// <summary>
            /// Articles have three on-disk versions, and all three extensions count as article
            /// files.
            /// </summary>
            public static string[] AllExt = new[] {V1.FileExt, V2.FileExt, V3.FileExt}.ToArray();

            /// <summary>
            /// For articles this is V1 (1.0), while the other kinds point at their V3 entry.
            /// </summary>
            public static Version LastSupportedVersion = V1.Version;

            public static string[] AllSupportedExt = new[] { V1.FileExt, V2.FileExt, V3.FileExt }.ToArray();

            public static string CurrentExt = V3.FileExt;

            public static Version CurrentVersion = V3.Version;

            #endregion

            public static class V1
            {
                public static string FileExt = ".sshistory";
                /// <summary>
                /// PdFileSystemProvider assigns this version to every non-zip article file, and
                /// Open reads a file as version 1 only when its metadata carries exactly this
                /// value.
                /// </summary>
                public static Version Version = new Version(1, 0);
            }

            public static class V2
            {
                /// <summary>
                /// A zip with this extension and no metadata entry is still read, as version-2
                /// metadata built from its file name.
                /// </summary>
                public static string FileExt = ".ssx";
                public static Version Version = new Version(2, 0);
            }

            public static class V3
            {
                public static string FileExt = ".ssa";
                public static Version Version = new Version(3, 0);
            }
        }

        public static class Manual
        {
            #region Functional

            public static string[] AllExt = new[] { V3.FileExt, V3.PackageExt }.ToArray();

            public static Version LastSupportedVersion = V3.Version;

            public static string[] AllSupportedExt = new[] {V3.FileExt, V3.PackageExt}.ToArray();

            public static string CurrentExt = V3.FileExt;

            /// <summary>
            /// Manuals have a second extension for their package form, next to the plain document
            /// extension.
            /// </summary>
            public static string CurrentPackageExt = V3.PackageExt;

            public static Version CurrentVersion = V3.Version;

            #endregion

            public static class V3
            {
                public static string FileExt = ".ssm";
                public static string PackageExt = ".ssmpackage";
                public static Version Version = new Version(3, 0);
            }
        }

        public static class Workspace
        {
            #region Functional

            public static string[] AllExt = new[] { V3.FileExt }.ToArray();

            public static Version LastSupportedVersion = V3.Version;

            public static string[] AllSupportedExt = new[] { V3.FileExt }.ToArray();

            public static string CurrentExt = V3.FileExt;

            public static Version CurrentVersion = V3.Version;

            #endregion

            public static class V3
            {
                public static string FileExt = ".ssw";
                public static Version Version = new Version(3, 0);
            }
        }

        /// <summary>
        /// The AppData extension is not part of the top-level AllExt, so GetMetadata returns null
        /// for it.
        /// </summary>
        public static class AppData
        {
            #region Functional

            public static string[] AllExt = new[] { V3.FileExt }.ToArray();

            public static Version LastSupportedVersion = V3.Version;

            public static string[] AllSupportedExt = new[] { V3.FileExt }.ToArray();

            public static string CurrentFileName = V3.FileName;

            public static string CurrentExt = V3.FileExt;

            public static Version CurrentVersion = V3.Version;

            #endregion

            public static class V3
            {
                /// <summary>
                /// Fixed file name whose extension equals FileExt below.
                /// </summary>
                public static string FileName = "valtevik.ssud";
                public static string FileExt = ".ssud";
                public static Version Version = new Version(3, 0);
            }
        }
    }
}
