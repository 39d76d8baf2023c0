/*
 * Static entry point for document files. Opening, reading metadata and saving all go through one
 * shared PdFileSystemProvider, while deleting, copying and moving act on the file system directly.
 * The Create methods build documents with default content and save them at once. App data creates
 * a workspace, a workspace creates its singles and manuals folders, and a manual creates one
 * chapter holding one new article. Each returns the saved metadata, with creation and write times
 * read back from the file.
 */
namespace SOLVARIO.Common.FileSystem
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows;

	using SOLVARIO.Common.Data;
	using SOLVARIO.Common.FileSystem.Data;

	using AlroLio.Kernel;

	public static class PdFile
	{
		/// <summary>
		/// A single provider is shared by every call, including saves that FlushAsync runs on
		/// background threads.
		/// </summary>
		private static readonly IFileSystemProvider _fileSystem = new PdFileSystemProvider();

		/// <summary>
		/// Opens the specified document.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns></returns>
		public static DocumentBase Open(string path)
		{
			return _fileSystem.Open(path);
		}

		/// <summary>
		/// Opens the specified document.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="path">The path.</param>
		/// <returns></returns>
		public static T Open<T>(string path) where T : DocumentBase
		{
			// If the opened document is not a T, the cast throws InvalidCastException.
			return (T)_fileSystem.Open(path);
		}

		public static DocumentMetadata GetMetadata(string path)
		{
			return _fileSystem.GetMetadata(path);
		}

		/// <summary>
		/// Saves document to the specified path.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="document"></param>
		public static DocumentMetadata Save(string path, DocumentBase document)
		{
            PDLog.Debug("PdFile::Save:: path={0}", path);

			// Returns the metadata the provider produces; unlike FlushAsync, it does not assign
			// that metadata to the document.
			return _fileSystem.Save(path, document);
		}

        /// <summary>
        /// Saves document to its original file path
        /// </summary>
        /// <param name="document"></param>
        public static void Flush(DocumentBase document)
        {
            // Blocks the caller until the background save finishes; a failure there surfaces as an
            // AggregateException.
            FlushAsync(document).Wait();
        }

        /// <summary>
        /// Saves document to its original file path
        /// </summary>
        /// <param name="document"></param>
        public static Task FlushAsync(DocumentBase document)
        {
            // This check runs on the calling thread, so a missing path throws at once instead of
            // inside the task.
            if (String.IsNullOrEmpty(document.OriginalFilePath))
            {
                throw new InvalidOperationException("Document should be with OriginalFilePath initialized");
            }

            PDLog.Debug("PdFile::FlushAsync:: filename={0}", document.OriginalFilePath);

            // Runs on a thread-pool thread. document.Metadata is replaced only after the save
            // returns, so callers must wait for the task before reading it.
            var t = Task.Factory.StartNew(() => 
            {
                PDLog.Debug("PdFile:FlushAsync:: flushing...");

                var metainfo = _fileSystem.Save(document.OriginalFilePath, document);
                document.Metadata = metainfo;
            });

            return t;
        }

        /// <summary>
        /// Deletes the specified document
        /// </summary>
        /// <param name="document"></param>
        public static void Delete(DocumentBase document)
        {
            // Articles are single files, deleted by path. Manuals own a directory, which is
            // removed with all its contents.
            if (document is DocumentArticle) { File.Delete(document.OriginalFilePath); return; }
            if (document is DocumentManual) { Directory.Delete(document.RootDir, true); return; }

            throw new NotSupportedException("Unsuported document type.");
        }

        public static void Delete(string path)
        {
            // Removes a single file by path, whatever its type; File.Delete does nothing if the
            // file does not exist.
            File.Delete(path);
        }

        /// <summary>
        /// Gets a value indicating whether the specified file is PD file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        ///   <c>true</c> if the specified file is PD file; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPdFile(string path)
        {
            // Path.GetExtension keeps the leading dot, so "guide.x" yields ".x"; the match follows
            // whatever Contains does on PdFileConstants.AllExt.
            string extension = Path.GetExtension(path);

            return PdFileConstants.AllExt.Contains(extension);
        }

		public static string CopyTo(string sourceFileName, string destDir, bool overwrite)
		{
			// The copy keeps the source file name inside destDir. When that name is taken and
			// overwrite is false, NextAvailableFileName supplies the path used instead, and the
			// returned path tells the caller which was used.
			string fileName = Path.GetFileName(sourceFileName);
			string destFilePath = Path.Combine(destDir, fileName);

			if (File.Exists(destFilePath) && !overwrite)
			{
				destFilePath = destFilePath.NextAvailableFileName();
			}

			// Passing true lets an allowed overwrite replace an existing file; the case of a taken
			// name without overwrite was redirected above.
			File.Copy(sourceFileName, destFilePath, true);

			return destFilePath;
		}

		public static string MoveTo(string sourceFileName, string destDir, bool overwrite)
		{
			string fileName = Path.GetFileName(sourceFileName);
			string destFilePath = Path.Combine(destDir, fileName);

			if (File.Exists(destFilePath) && !overwrite)
			{
				destFilePath = destFilePath.NextAvailableFileName();
			}

			// Moving a file onto itself would delete it in the next step, so a same-path move
			// returns early. The comparison ignores case, as Windows paths do.
			if (string.Equals(Path.GetFullPath(sourceFileName), Path.GetFullPath(destFilePath), StringComparison.OrdinalIgnoreCase))
			{
				return destFilePath;
			}

			// File.Move throws if the target exists, so an allowed overwrite deletes the target
			// first.
			if (File.Exists(destFilePath))
			{
				File.Delete(destFilePath);
			}

			File.Move(sourceFileName, destFilePath);

			return destFilePath;
		}

		/// <summary>
        /// Creates new article
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static DocumentMetadata CreateArticle(string directory, string title = "New Guide")
        {
            // The article's content lives in a temporary folder only while it is saved; the
            // finally block removes that folder whether the save succeeds or throws.
            string tempDir = PDEnvironment.CreateTempFolder();
            try
            { 
                Guid articleId = Guid.NewGuid();
                // The file is named by a fresh GUID plus the current article extension, inside the
                // given directory.
                string articleFilename = Path.ChangeExtension(articleId.ToString(), PdFileConstants.Article.CurrentExt);
                string articlePath = Path.Combine(directory, articleFilename);
                var metainfo = new DocumentMetadata(articlePath, title, PdFileType.Article, PdFileConstants.Article.CurrentVersion);

                // Sections and steps start null, and the media folder is a path inside the
                // temporary folder.
                var pdfile = new DocumentArticle(
                    title,
                    "Default description", 
                    new DocumentAuthor(CoreGlobal.AuthenticatedUser.UserName),
                    null,
                    null,
                    metainfo,
                    tempDir,
                    Path.Combine(tempDir, DocumentConstants.MediaDirectoryName));

                // The article is saved at its final path; its creation and write times are then
                // read back so the returned metadata matches the file.
                Save(articlePath, pdfile);
                
                var fileInfo = new FileInfo(articlePath);
                pdfile.Metadata.CreatedAt = fileInfo.CreationTimeUtc;
                pdfile.Metadata.ModifiedAt = fileInfo.LastWriteTimeUtc;

                return pdfile.Metadata;
            }
            finally
            {
                Directory.Delete(tempDir, true);
            }
        }

        public static DocumentMetadata CreateManual(string directory, string title = "New Manual")
        {
            Guid manualId = Guid.NewGuid();

            // Each manual gets its own directory named from a fresh GUID; if that name is taken,
            // NextAvailableDirectoryName supplies the one actually used. The manual file and its
            // first article are both created inside it.
            string manualXmlRootDirPath = Path.Combine(directory, manualId.ToString().NormalizeForFileName());
            manualXmlRootDirPath = manualXmlRootDirPath.NextAvailableDirectoryName();

            // XML filename
            string manualFilename = Path.ChangeExtension(manualId.ToString(), PdFileConstants.Manual.CurrentExt);
            string manualPath = Path.Combine(manualXmlRootDirPath, manualFilename);

            Directory.CreateDirectory(manualXmlRootDirPath);
            // On any failure the whole manual directory is deleted, including an article already
            // created in it. The error is then logged and shown in a message box, and null is
            // returned instead of throwing.
            try
            {
                // Create default chapter
                var chapter = CreateChapter("Default Chapter");

                // Create article
                var article = CreateArticle(manualXmlRootDirPath, "New Guide");

                // Add reference to the article
                chapter.Articles = new DocumentArticleReference[] 
                {
                    new DocumentArticleReference(
                        article.Title, 
                        article.Path, 
                        article.ModifiedAt, 
                        false)
                };
                var chapters = new DocumentManualChapter[] { chapter };

                var metainfo = new DocumentMetadata(manualPath, title, PdFileType.Manual, PdFileConstants.Manual.CurrentVersion);
                // OriginalFilePath is set explicitly, which FlushAsync requires before it will
                // save.
                var pd = new DocumentManual(title, "Default description", new DocumentAuthor(CoreGlobal.AuthenticatedUser.UserName), chapters, metainfo, manualXmlRootDirPath)
                {
                    OriginalFilePath = manualPath
                };

                PdFile.Save(manualPath, pd);

                var fileInfo = new FileInfo(manualPath);
                pd.Metadata.CreatedAt = fileInfo.CreationTimeUtc;
                pd.Metadata.ModifiedAt = fileInfo.LastWriteTimeUtc;

                return pd.Metadata;
            }

            catch (Exception e)
            {
                Directory.Delete(manualXmlRootDirPath, true);

                PDLog.Error(e);
                System.Windows.MessageBox.Show("Cannot create manual" + e);
            }

            return null;
        }

        public static DocumentMetadata CreateWorkspace(string directory)
        {
            Guid workspaceId = Guid.NewGuid();
            // Like a manual, a workspace gets a GUID-named directory, adjusted by
            // NextAvailableDirectoryName, with the workspace file inside it.
            string workspaceXmlRootDirPath = Path.Combine(directory, workspaceId.ToString().NormalizeForFileName());

            PDLog.Debug("CreateWorkspace:: rootdir={0}", workspaceXmlRootDirPath);

            workspaceXmlRootDirPath = workspaceXmlRootDirPath.NextAvailableDirectoryName();

            PDLog.Debug("CreateWorkspace:: nextrootdir={0}", workspaceXmlRootDirPath);

            string workspaceFilename = Path.ChangeExtension(workspaceId.ToString(), PdFileConstants.Workspace.CurrentExt);
            string workspacePath = Path.Combine(workspaceXmlRootDirPath, workspaceFilename);

            PDLog.Debug("CreateWorkspace:: filename={0}", workspacePath);

            Directory.CreateDirectory(workspaceXmlRootDirPath);

            PDLog.Debug("CreateWorkspace:: dir created = {0}", workspaceXmlRootDirPath);

            // Failures delete the workspace directory with its subfolders, show a message box and
            // return null.
            try
            {
                // A new workspace starts with one service account, an ImageShack entry with a
                // fresh id.
                var defaultServiceAccounts = new List<ServiceAccount>()
                {
                    new ImageShackAccount(Guid.NewGuid(), "ImageShack")
                };

                var metainfo = new DocumentMetadata(workspacePath, "Workspace", PdFileType.Workspace, PdFileConstants.Workspace.CurrentVersion);
                // The singles and manuals folders sit directly under the workspace directory and
                // are created before saving.
                var pd = new DocumentWorkspace(
                    "Workspace",
                    Path.Combine(workspaceXmlRootDirPath, "singles"),
                    Path.Combine(workspaceXmlRootDirPath, "manuals"),
                    null,
                    null,
                    defaultServiceAccounts.ToArray(),
                    metainfo,
                    workspaceXmlRootDirPath);

                PDLog.Debug("CreateWorkspace:: creating dirs. singles={0}. manuals={1}", pd.SinglesDir, pd.ManualsDir);

                Directory.CreateDirectory(pd.SinglesDir);
                Directory.CreateDirectory(pd.ManualsDir);

                PDLog.Debug("CreateWorkspace:: saving...");

                PdFile.Save(workspacePath, pd);

                var fileInfo = new FileInfo(workspacePath);
                pd.Metadata.CreatedAt = fileInfo.CreationTimeUtc;
                pd.Metadata.ModifiedAt = fileInfo.LastWriteTimeUtc;

                PDLog.Debug("CreateWorkspace:: created");

                // This line is only reached after a successful save, so a failed creation leaves
                // the first-run flag untouched.
                CoreGlobal.IsFirstRun = true;

                return pd.Metadata;
            }
            catch (Exception)
            {
                Directory.Delete(workspaceXmlRootDirPath, true);
                System.Windows.MessageBox.Show("Cannot create workspace");
            }

            return null;
        }

        public static DocumentManualChapter CreateChapter(string title)
        {
            // New chapters get a fresh id and an empty, non-null article list.
            return new DocumentManualChapter(
                Guid.NewGuid(),
                title,
                new DocumentArticleReference[0]);
        }

        public static DocumentMetadata CreateAppData(string directory, string workspaceRootDir)
        {
            // The file name is fixed by PdFileConstants, so repeated calls in the same directory
            // target the same path.
            var appDataFilePath = Path.Combine(directory, PdFileConstants.AppData.CurrentFileName);
            PDLog.Debug("CreateAppData:: filename={0}", appDataFilePath);
            try
            {
                var metainfo = new DocumentMetadata(appDataFilePath, "AppData", PdFileType.AppData, PdFileConstants.AppData.CurrentVersion);
                // Each call creates a brand-new workspace under workspaceRootDir and lists it as
                // the only workspace reference, passing true for it.
                var newWorkspaceMetaInfo = PdFile.CreateWorkspace(workspaceRootDir);
                var workspaces = new[] { new DocumentWorkspaceReference(newWorkspaceMetaInfo.Title, newWorkspaceMetaInfo.Path, true, newWorkspaceMetaInfo.ModifiedAt) };

                var pd = new DocumentAppData(
                    new DocumentAppDataInfo(PdConstants.ProductVersion, DateTime.MinValue), 
                    workspaces, 
                    DocumentAppDataOptions.Default, 
                    metainfo,
                    directory);

                PDLog.Debug("CreateAppData:: saving...");

                PdFile.Save(appDataFilePath, pd);

                var fileInfo = new FileInfo(appDataFilePath);
                pd.Metadata.CreatedAt = fileInfo.CreationTimeUtc;
                pd.Metadata.ModifiedAt = fileInfo.LastWriteTimeUtc;

                PDLog.Debug("CreateAppData:: created");

                return pd.Metadata;
            }
            catch (Exception e)
            {
                // Unlike the workspace and manual creators, this method logs failures and rethrows
                // them with the original stack trace instead of returning null.
                PDLog.Error(e, "Failed to created app data: ");
                throw;
            }
        }
	}
}
