/*
 * Reads and writes document files on disk. A file that is not a zip archive can only be a
 * version-1 article, read by DocumentFile1RW. A zip archive carries a serialized metadata entry,
 * and the runtime type of that metadata selects the V2 or V3 reader/writer in GetRW. Open and
 * GetMetadata reach the zip content through OpenReader, which opens the archive, reads its
 * metadata and hands both to a callback. Save converts the document to its file model and lets
 * OpenWriter build a new archive: metadata first, then the reader/writer's entries, then a single
 * save. After every read or write, CreatedAt and ModifiedAt are taken from the file system, not
 * from the file content.
 */
namespace SOLVARIO.Common.FileSystem
{
    using SOLVARIO.Common.Data;
    using SOLVARIO.Common.FileSystem.Data;

    using Ionic.Zip;
    using Ionic.Zlib;

    using System;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;

    public class PdFileSystemProvider : IFileSystemProvider
    {
        /// <summary>
        /// Returns null for a missing file, or for a non-zip file whose metadata is null or is not
        /// version 1. Read errors are logged and rethrown.
        /// </summary>
        public DocumentBase Open(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }

            if (!ZipFile.IsZipFile(fileName))
            {
                try
                {
                    // For a non-zip file, GetMetadata returns version-1 article metadata only when
                    // the extension is an article extension. Otherwise it returns null, and the
                    // else branch below returns null.
                    var metadata = GetMetadata(fileName);

                    if (metadata != null && metadata.Version == PdFileConstants.Article.V1.Version)
                    {
                        var reader = new DocumentFile1RW();
                        var rawMetadata = new DocumentFileMetadata(metadata.Title, metadata.Version);

                        var document = DocumentFileTransformer.FromFile(reader.Open(fileName, rawMetadata));
                        document.OriginalFilePath = fileName;

                        var fileInfo = new FileInfo(fileName);
                        // File-system times overwrite whatever the transformer produced.
                        document.Metadata.CreatedAt = fileInfo.CreationTimeUtc;
                        document.Metadata.ModifiedAt = fileInfo.LastWriteTimeUtc;

                        return document;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    PDLog.Error(ex);
                    throw;
                }
            }
            else
            {
                return OpenReader(
                        fileName,
                        (zip, metadata) =>
                        {
                            // Metadata types other than V2 or V3 throw NotSupportedException.
                            // OpenReader then logs the exception and rethrows it.
                            var rw = GetRW(metadata);
                            var rawDocument = rw.Open(zip, metadata);

                            // The metadata read from the archive is attached to the raw document
                            // before it is transformed, so the transformer sees the stored values.
                            rawDocument.Metadata = metadata;

                            var document = DocumentFileTransformer.FromFile(rawDocument);
                            document.OriginalFilePath = fileName;

                            var fileInfo = new FileInfo(fileName);
                            document.Metadata.CreatedAt = fileInfo.CreationTimeUtc;
                            document.Metadata.ModifiedAt = fileInfo.LastWriteTimeUtc;

                            return document;
                        });
            }
        }

        /// <summary>
        /// The reader/writer is chosen from the document's own metadata type. Any error in
        /// conversion or writing propagates to the caller.
        /// </summary>
        public DocumentMetadata Save(string fileName, DocumentBase document)
        {
            PDLog.Debug("Save:: filename={0}", fileName);

            var metadata = DocumentFileTransformer.FromFile(
                OpenWriter(
                    fileName,
                    DocumentFileTransformer.ToFile(document),
                    (zip, doc) => GetRW(doc.Metadata).Write(zip, doc)), fileName);

            // The file is inspected after it is written, so the returned times reflect the new
            // save.
            var fileInfo = new FileInfo(fileName);
            metadata.CreatedAt = fileInfo.CreationTimeUtc;
            metadata.ModifiedAt = fileInfo.LastWriteTimeUtc;

            PDLog.Debug("Save:: document saved");

            return metadata;
        }

        /// <summary>
        /// Returns null for a missing file and for an extension outside PdFileConstants.AllExt. It
        /// also returns null for a non-zip file without an article extension, and for any failure
        /// while reading a zip, which is logged and swallowed here, unlike Open.
        /// </summary>
        public DocumentMetadata GetMetadata(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }

            var ext = Path.GetExtension(fileName);

            if (!PdFileConstants.AllExt.Contains(ext))
            {
                return null;
            }

            if (!ZipFile.IsZipFile(fileName))
            {
                // A non-zip Manual or Workspace file is not readable, so null is returned.
                if (!PdFileConstants.Article.AllExt.Contains(ext))
                {
                    return null;
                }

                var fileInfo = new FileInfo(fileName);

                // Non-zip articles are not opened here. The title is the file name without its
                // extension, and the version is fixed at 1.0.
                return new DocumentMetadata(
                    fileName,
                    Path.GetFileNameWithoutExtension(fileName),
                    PdFileType.Article,
                    PdFileConstants.Article.V1.Version)
                        {
                            CreatedAt = fileInfo.CreationTimeUtc,
                            ModifiedAt = fileInfo.LastWriteTimeUtc
                        };
            }

            try
            {
                var fileInfo = new FileInfo(fileName);

                return OpenReader(
                    fileName,
                    (zip, metadata) =>
                    {
                        var result = DocumentFileTransformer.FromFile(metadata, fileName);
                        result.CreatedAt = fileInfo.CreationTimeUtc;
                        result.ModifiedAt = fileInfo.LastWriteTimeUtc;

                        return result;
                    });
            }
            catch (Exception ex)
            {
                PDLog.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns a new reader/writer for each call, chosen by the metadata's runtime type.
        /// </summary>
        protected IDocumentFileRW GetRW(DocumentFileMetadata metadata)
        {
            if (metadata is DocumentFileV2Metadata)
            {
                return new DocumentFileV2RW();
            }
            else if (metadata is FileV3Metadata)
            {
                return new DocumentFileV3RW();
            }
            else
            {
                throw new NotSupportedException("Not supported metadata type.");
            }
        }

        /// <summary>
        /// The archive is disposed as soon as the action returns, so the action must finish reading
        /// its entries before returning. Errors are logged and rethrown, so a failure reached
        /// through GetMetadata is logged twice.
        /// </summary>
        protected T OpenReader<T>(string fileName, Func<ZipFile, DocumentFileMetadata, T> action)
        {
            try
            {
                using (var zip = ZipFile.Read(fileName))
                {
                    var metadata = GetMetadata(zip);
                    return action(zip, metadata);
                }
            }
            catch (Exception ex)
            {
                PDLog.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a new archive in memory rather than updating an existing one. Entries are stored
        /// without compression, and DotNetZip's temporary files go to the app temp folder. Returns
        /// the document's metadata, which may be null.
        /// </summary>
        protected DocumentFileMetadata OpenWriter(string fileName, DocumentFileBase document, Action<ZipFile, DocumentFileBase> action)
        {
            PDLog.Debug("OpenWriter:: filename={0}", fileName);

            try
            {
                var metadata = document.Metadata;

                using (var zip = new ZipFile() { CompressionLevel = CompressionLevel.None, TempFileFolder = PDEnvironment.TempDir })
                {
                    PDLog.Debug("OpenWriter:: tempdir={0}", zip.TempFileFolder);
                    if (metadata != null)
                    {
                        PDLog.Debug("OpenWriter:: adding metadata...");
                        using (MemoryStream stream = new MemoryStream())
                        {
                            // Serialization uses the base metadata type, matching the deserializer
                            // below. GetRW later relies on the runtime type of the object read
                            // back.
                            var xmlSerializer = new XmlSerializer(typeof(DocumentFileMetadata));
                            xmlSerializer.Serialize(stream, metadata);
                            zip.AddEntry(PdFileConstants.MetadataFileName, stream.ToArray());
                        }
                    }
                    else
                    {
                        // Without a metadata entry, a later read fails unless the file has the
                        // version-2 article extension.
                        PDLog.Debug("OpenWriter:: no metadata to add");
                    }

                    PDLog.Debug("OpenWriter:: running custom action...");
                    // The reader/writer adds its own entries here, after the metadata entry is
                    // already in the archive.
                    action(zip, document);
                    PDLog.Debug("OpenWriter:: saving document...");
                    // The whole file is written at this point. Nothing reaches disk before the
                    // action has completed.
                    zip.Save(fileName);
                }

                return metadata;
            }
            catch (Exception ex)
            {
                PDLog.Error(ex);
                throw;
            }
        }

        private static DocumentFileMetadata GetMetadata(ZipFile zip)
        {
            // The path the archive was read from. Its extension decides the fallback when no
            // metadata entry exists.
            string fileName = zip.Name;

            DocumentFileMetadata metadata;
            var metadataEntry = zip[PdFileConstants.MetadataFileName];

            if (metadataEntry == null)
            {
                if (Path.GetExtension(fileName) == PdFileConstants.Article.V2.FileExt)
                {
                    return new DocumentFileV2Metadata(Path.GetFileNameWithoutExtension(fileName), PdFileConstants.Article.V2.Version);
                }
                else
                {
                    // For example, a ".ssa" zip with no metadata entry ends here, and
                    // GetMetadata(string) turns that into null.
                    throw new InvalidOperationException("Invalid file format.");
                }
            }

            try
            {
                using (var stream = metadataEntry.OpenReader())
                using (var xmlReader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    var xmlSerializer = new XmlSerializer(typeof(DocumentFileMetadata));
                    metadata = (DocumentFileMetadata)xmlSerializer.Deserialize(xmlReader);
                }
            }
            catch (Exception ex)
            {
                // Any parse or type error is wrapped, with the original kept as the inner
                // exception.
                throw new InvalidOperationException("Invalid metadata format.", ex);
            }

            return metadata;
        }
    }
}
