/*
 * Reads and writes the V3 document archive. Every document type is a ZIP holding the XML entry
 * named by MainFileName; articles also carry their media files, and manual packages carry the
 * manual and article files. Open picks a reader from the metadata type. Each reader extracts the
 * archive into a temporary folder, checking entry paths first, then deserializes the main XML and
 * sets RootDir and OriginalFilePath. Write dispatches on the runtime type: each writer adds any
 * referenced files and then serializes the document into an in-memory entry.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ionic.Zip;
using SOLVARIO.Common.Data;

namespace SOLVARIO.Common.FileSystem.Data
{
    public class DocumentFileV3RW : IDocumentFileRW
    {
        /// <summary>
        /// Readers open this name from the extraction folder and writers add it with AddEntry, so
        /// both sides must use the same name.
        /// </summary>
        protected const string MainFileName = "document.xml";

        #region IDocumentFileRW Members

        /// <summary>
        /// Always throws; this class opens documents only from a ZipFile.
        /// </summary>
        public DocumentFileBase Open(string fileName, DocumentFileMetadata metadata)
        {
            throw new NotSupportedException("Unsupported operation");
        }

        /// <summary>
        /// The metadata must be a FileV3Metadata, or the cast throws InvalidCastException. Its Type
        /// selects the reader, and a type with no matching branch ends in NotSupportedException.
        /// </summary>
        public DocumentFileBase Open(ZipFile zip, DocumentFileMetadata metadata)
        {
            var m = (FileV3Metadata)metadata;
            if (m.Type == DocumentFileV3Type.Article) return OpenArticle(zip);
            if (m.Type == DocumentFileV3Type.Manual) return OpenManual(zip);
            if (m.Type == DocumentFileV3Type.Workspace) return OpenWorkspace(zip);
            if (m.Type == DocumentFileV3Type.AppData) return OpenAppData(zip);
            if (m.Type == DocumentFileV3Type.ManualPackage) return OpenManualPackage(zip);

            throw new NotSupportedException("Unsupported document type.");
        }

        /// <summary>
        /// RootDir points at the temporary extraction folder, where the bundled manual and article
        /// files sit at the top level, as WriteManualPackage placed them.
        /// </summary>
        private DocumentFileBase OpenManualPackage(ZipFile zip)
        {
            var rootDir = PDEnvironment.CreateTempFolder();
            var filePath = Path.Combine(rootDir, MainFileName);

            // 1. Extract the file content.
            ExtractAllInto(zip, rootDir);

            // 2. Deserialize.
            DocumentFileV3ManualPackage document;
            // Throws FileNotFoundException if the archive had no main XML entry.
            using (var inputStream = File.OpenRead(filePath))
            {
                var serializer = new XmlSerializer(typeof(DocumentFileBase));
                // Read with the DocumentFileBase root and cast, so XML holding another document
                // type throws InvalidCastException here.
                document = (DocumentFileV3ManualPackage)serializer.Deserialize(inputStream);
            }

            // 3. Set RootDir
            document.RootDir = rootDir;

            // 4. Set the OriginalFilePath
            document.OriginalFilePath = zip.Name;
            return document;
        }

        /// <summary>
        /// Unlike the article and package readers, this sets RootDir to the folder that holds the
        /// archive, not to the extraction folder, so relative paths in the manual are taken next to
        /// the archive file.
        /// </summary>
        public DocumentFileV3Manual OpenManual(ZipFile zip)
        {
            // Captured up front and used for both RootDir and OriginalFilePath.
            var originalFilePath = zip.Name;
            var rootDir = PDEnvironment.CreateTempFolder();
            var filePath = Path.Combine(rootDir, MainFileName);

            // 1. Extract the file content.
            ExtractAllInto(zip, rootDir);

            // 2. Deserialize.
            DocumentFileV3Manual document;
            using (var inputStream = File.OpenRead(filePath))
            {
                var serializer = new XmlSerializer(typeof(DocumentFileBase));
                document = (DocumentFileV3Manual)serializer.Deserialize(inputStream);
            }

            // 3. Set RootDir
            document.RootDir = Path.GetDirectoryName(originalFilePath);

            // 4. Set the OriginalFilePath
            document.OriginalFilePath = originalFilePath;

            return document;
        }

        /// <summary>
        /// Uses DocumentFileV3Article as the serializer root, matching WriteArticle. Example: media
        /// saved from C:\work\shot.png is stored under the media folder entry and its Path becomes
        /// the media folder name plus shot.png, so after extraction RootDir plus Path finds that
        /// file in the temporary folder.
        /// </summary>
        public DocumentFileV3Article OpenArticle(ZipFile zip)
        {
            var rootDir = PDEnvironment.CreateTempFolder();
            var filePath = Path.Combine(rootDir, MainFileName);

            // 1. Extract the file content.
            ExtractAllInto(zip, rootDir);

            // 2. Deserialize.
            DocumentFileV3Article document;
            using (var inputStream = File.OpenRead(filePath))
            {
                var serializer = new XmlSerializer(typeof(DocumentFileV3Article));
                document = (DocumentFileV3Article)serializer.Deserialize(inputStream);
            }

            // 3. Set RootDir
            document.RootDir = rootDir;

            // 4. Set the OriginalFilePath
            document.OriginalFilePath = zip.Name;
            
            // 5. Make sure the media directory exists
            var originalMediaFilesFolder = Path.Combine(document.RootDir, DocumentConstants.MediaDirectoryName);
            // Guarantees the media folder exists whether or not the archive contained any media
            // entries.
            if (!Directory.Exists(originalMediaFilesFolder))
                Directory.CreateDirectory(originalMediaFilesFolder);

            // 6. Done!
            return document;
        }

        /// <summary>
        /// Same steps as OpenManual: RootDir is the archive's own folder, not the extraction
        /// folder.
        /// </summary>
        public FileV3Workspace OpenWorkspace(ZipFile zip)
        {
            var originalFilePath = zip.Name;
            var rootDir = PDEnvironment.CreateTempFolder();
            var filePath = Path.Combine(rootDir, MainFileName);

            // 1. Extract the file content.
            ExtractAllInto(zip, rootDir);

            // 2. Deserialize.
            FileV3Workspace document;
            using (var inputStream = File.OpenRead(filePath))
            {
                var serializer = new XmlSerializer(typeof(DocumentFileBase));
                document = (FileV3Workspace)serializer.Deserialize(inputStream);
            }

            // 3. Set RootDir
            document.RootDir = Path.GetDirectoryName(originalFilePath);

            // 4. Set the OriginalFilePath
            document.OriginalFilePath = originalFilePath;

            return document;
        }

        /// <summary>
        /// Same steps as OpenManual: RootDir is the archive's own folder, not the extraction
        /// folder.
        /// </summary>
        public FileV3AppData OpenAppData(ZipFile zip)
        {
            var originalFilePath = zip.Name;
            var rootDir = PDEnvironment.CreateTempFolder();
            var filePath = Path.Combine(rootDir, MainFileName);

            // 1. Extract the file content.
            ExtractAllInto(zip, rootDir);

            // 2. Deserialize.
            FileV3AppData document;
            using (var inputStream = File.OpenRead(filePath))
            {
                var serializer = new XmlSerializer(typeof(DocumentFileBase));
                document = (FileV3AppData)serializer.Deserialize(inputStream);
            }

            // 3. Set RootDir
            document.RootDir = Path.GetDirectoryName(originalFilePath);

            // 4. Set the OriginalFilePath
            document.OriginalFilePath = originalFilePath;

            return document;
        }

        /// <summary>
        /// Checks every entry before extracting anything, so an archive with one entry resolving
        /// outside rootDir throws InvalidDataException and nothing is written.
        /// </summary>
        private static void ExtractAllInto(ZipFile zip, string rootDir)
        {
            var basePath = Path.GetFullPath(rootDir);
            // The trailing separator keeps the prefix test exact. Without it, a root of
            // C:\Temp\abc would accept an entry resolving to C:\Temp\abcd\x.xml, because that
            // string also starts with C:\Temp\abc.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            foreach (var entry in zip)
            {
                // GetFullPath collapses dot-dot segments, so an entry named ..\x.xml resolves to
                // the parent folder and fails the test. A rooted entry name makes Path.Combine
                // return it unchanged, which fails the test too.
                var targetPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                // Case-insensitive, as Windows file paths are.
                if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Archive entry is outside of the target directory: " + entry.FileName);
            }

            // Reached only after every entry has passed the check.
            zip.ExtractAll(rootDir);
        }

        /// <summary>
        /// The checks run in order and the first matching runtime type wins. The writers only add
        /// entries and never call Save, so the caller must save the zip.
        /// </summary>
        public void Write(ZipFile zip, DocumentFileBase document)
        {
            if (document is DocumentFileV3Article) { WriteArticle(zip, document as DocumentFileV3Article); return; }
            if (document is DocumentFileV3Manual) { WriteManual(zip, document as DocumentFileV3Manual); return; }
            if (document is FileV3Workspace) { WriteWorkspace(zip, document as FileV3Workspace); return; }
            if (document is FileV3AppData) { WriteAppData(zip, document as FileV3AppData); return; }
            if (document is DocumentFileV3ManualPackage) { WriteManualPackage(zip, document as DocumentFileV3ManualPackage); return; }

            throw new NotSupportedException("Unsupported document type");
        }

        /// <summary>
        /// Adds the manual and each article at the archive root (empty directory-in-archive), then
        /// the package XML, which keeps the item paths as they were. Two items with the same file
        /// name map to one entry name, and DotNetZip rejects the second with an ArgumentException,
        /// which the catch logs and rethrows.
        /// </summary>
        private void WriteManualPackage(ZipFile zip, DocumentFileV3ManualPackage document)
        {
            try
            {
                // Add the Manual
                var manualFilePath = new Uri(Path.Combine(document.RootDir, document.Manual.Path)).LocalPath;
                zip.AddFile(manualFilePath, string.Empty);

                foreach (var article in document.Articles)
                {
                    var articleFilePath = new Uri(Path.Combine(document.RootDir, article.Path)).LocalPath;
                    zip.AddFile(articleFilePath, string.Empty);
                }

                // Serialized into memory and added as an entry, so no temporary file is needed;
                // ToArray copies the whole buffer whatever the stream position.
                using (var stream = new MemoryStream())
                {
                    var serializer = new XmlSerializer(typeof(DocumentFileBase));
                    serializer.Serialize(stream, document);
                    zip.AddEntry(MainFileName, stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows with a bare throw, so the caller still gets the original
                // exception and stack trace.
                PDLog.Error(ex, "WriteToFile: Could not write to file.");
                throw;
            }
        }

        /// <summary>
        /// Writes only the XML entry; no other files are packed.
        /// </summary>
        private void WriteAppData(ZipFile zip, FileV3AppData document)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    var serializer = new XmlSerializer(typeof(DocumentFileBase));
                    serializer.Serialize(stream, document);
                    zip.AddEntry(MainFileName, stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                PDLog.Error(ex, "WriteToFile: Could not write to file.");
                throw;
            }
        }

        /// <summary>
        /// Writes only the XML entry; no other files are packed.
        /// </summary>
        private void WriteWorkspace(ZipFile zip, FileV3Workspace document)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    var serializer = new XmlSerializer(typeof(DocumentFileBase));
                    serializer.Serialize(stream, document);
                    zip.AddEntry(MainFileName, stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                PDLog.Error(ex, "WriteToFile: Could not write to file.");
                throw;
            }
        }

        /// <summary>
        /// Adds only the XML, so files the manual refers to stay outside the archive; OpenManual
        /// matches this by setting RootDir to the archive's folder.
        /// </summary>
        public void WriteManual(ZipFile zip, DocumentFileV3Manual document)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    var serializer = new XmlSerializer(typeof(DocumentFileBase));
                    serializer.Serialize(stream, document);
                    zip.AddEntry(MainFileName, stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                PDLog.Error(ex, "WriteToFile: Could not write to file.");
                throw;
            }
        }

        /// <summary>
        /// Steps without media are skipped. For each media step, the file at RootDir plus Path is
        /// added under MediaDirectoryName, and Path is rewritten in place so that the XML points at
        /// the archived copy. The in-memory document keeps the rewritten paths after the call, even
        /// if it throws part-way.
        /// </summary>
        public void WriteArticle(ZipFile zip, DocumentFileV3Article document)
        {
            try
            {
                // Steps must not be null; Where throws ArgumentNullException otherwise.
                foreach (var step in document.Steps.Where(s => s.Media != null))
                {
                    // Add the media file to the document
                    var fileName = new Uri(Path.Combine(document.RootDir, step.Media.Path)).LocalPath;
                    zip.AddFile(fileName, DocumentConstants.MediaDirectoryName);
                    // Example: Path shots\a.png is added as an a.png entry under the media folder
                    // and becomes MediaDirectoryName combined with a.png. The shots folder is
                    // dropped, so two steps with an a.png in different folders produce the same
                    // entry name, and AddFile throws.
                    step.Media.Path = Path.Combine(DocumentConstants.MediaDirectoryName, Path.GetFileName(step.Media.Path));
                }

                using (var stream = new MemoryStream())
                {
                    // Must stay the same root type as OpenArticle uses, or saved articles no
                    // longer read back.
                    var serializer = new XmlSerializer(typeof(DocumentFileV3Article));
                    serializer.Serialize(stream, document);
                    zip.AddEntry(MainFileName, stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                PDLog.Error(ex, "WriteToFile: Could not write to file.");
                throw;
            }
        }

        #endregion
    }
}
