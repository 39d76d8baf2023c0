/*
 * Converts between the XML file models of documents and the domain document models in both
 * directions, as extension methods. Reading accepts version 1, version 2 and five version 3 file
 * types, and hands each to its own transformer or to FileV3Mapper. Writing recognises only five
 * domain document kinds and always goes through FileV3Mapper.ToFileV3, with no branch to the
 * version 1 or version 2 transformers. Metadata is converted by a separate overload that passes
 * the file path through unchanged.
 */
using System;
using SOLVARIO.Common.Data;

namespace SOLVARIO.Common.FileSystem.Data
{
    public static class DocumentFileTransformer
    {
        /// <summary>
        /// Трансформирует файловый формат документа в доменный
        /// </summary>
        public static DocumentBase FromFile(this DocumentFileBase document)
        {
            // Each branch tests one concrete type with as and returns on the first match, so the
            // order of the checks decides which mapper runs if an object matched more than one. A
            // null document matches nothing and ends in the NotSupportedException at the bottom.
            var documentV1 = document as DocumentFileV1;
            if (documentV1 != null)
            {
                return DocumentFileV1Transformer.FromFile(documentV1);
            }

            var documentV2 = document as DocumentFileV2;
            if (documentV2 != null)
            {
                return DocumentFile2Transformer.FromFile(documentV2);
            }

            var documentV3Article = document as DocumentFileV3Article;
            if (documentV3Article != null)
            {
                return FileV3Mapper.FromFile(documentV3Article);
            }

            var documentV3Manual = document as DocumentFileV3Manual;
            if (documentV3Manual != null)
            {
                return FileV3Mapper.FromFile(documentV3Manual);
            }

            var documentV3Workspace = document as FileV3Workspace;
            if (documentV3Workspace != null)
            {
                return FileV3Mapper.FromFile(documentV3Workspace);
            }

            var documentV3AppData = document as FileV3AppData;
            if (documentV3AppData != null)
            {
                return FileV3Mapper.FromFile(documentV3AppData);
            }

            var documentV3ManualPackage = document as DocumentFileV3ManualPackage;
            if (documentV3ManualPackage != null)
            {
                return FileV3Mapper.FromFile(documentV3ManualPackage);
            }

            throw new NotSupportedException("Unsupported document type");
        }

        public static DocumentFileBase ToFile(this SOLVARIO.Common.Data.DocumentBase document)
        {
            // Only domain types are tested here, so any document that is written goes to one of
            // the FileV3Mapper.ToFileV3 overloads; a null document or any other domain kind throws
            // NotSupportedException.
            var documentV3Article = document as SOLVARIO.Common.Data.DocumentArticle;
            if (documentV3Article != null)
            {
                return FileV3Mapper.ToFileV3(documentV3Article);
            }

            var documentV3Manual = document as SOLVARIO.Common.Data.DocumentManual;
            if (documentV3Manual != null)
            {
                return FileV3Mapper.ToFileV3(documentV3Manual);
            }

            var documentV3Workspace = document as SOLVARIO.Common.Data.DocumentWorkspace;
            if (documentV3Workspace != null)
            {
                return FileV3Mapper.ToFileV3(documentV3Workspace);
            }

            var documentV3AppData = document as SOLVARIO.Common.Data.DocumentAppData;
            if (documentV3AppData != null)
            {
                return FileV3Mapper.ToFileV3(documentV3AppData);
            }

            var documentV3ManualPackage = document as SOLVARIO.Common.Data.DocumentManualPackage;
            if (documentV3ManualPackage != null)
            {
                return FileV3Mapper.ToFileV3(documentV3ManualPackage);
            }

            throw new NotSupportedException("Unsupported document type");
        }

        /// <summary>
        /// Трансформирует метаданные файлового формата документа в доменный
        /// </summary>
        public static DocumentMetadata FromFile(this DocumentFileMetadata metadata, string path)
        {
            // Only version 2 and version 3 metadata are recognised; any other metadata type, or
            // null, throws NotSupportedException. The path argument reaches the chosen mapper
            // unchanged.
            var documentV2 = metadata as DocumentFileV2Metadata;
            if (documentV2 != null)
            {
                return DocumentFile2Transformer.FromFile(documentV2, path);
            }

            var documentV3 = metadata as FileV3Metadata;
            if (documentV3 != null)
            {
                return FileV3Mapper.FromFile(documentV3, path);
            }

            throw new NotSupportedException("Unsupported metadata type");
        }
    }
}
