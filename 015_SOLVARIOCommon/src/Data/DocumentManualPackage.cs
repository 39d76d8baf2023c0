/*
 * Describes a manual package: one manual reference and an array of article references, on top of
 * the metadata and root directory kept by DocumentBase.
 */
namespace SOLVARIO.Common.Data
{
    public class DocumentManualPackage : DocumentBase
    {
        public DocumentManualPackage(
            DocumentPackageItemReference manual,
            DocumentPackageItemReference[] articles,
            DocumentMetadata metadata,
            string rootDir)
            : base(metadata, rootDir)
        {
            Manual = manual;
            Articles = articles;
        }

        public DocumentPackageItemReference Manual { get; protected set; }

        /// <summary>
        /// Stored as given, so a null or empty array passes through unchanged.
        /// </summary>
        public DocumentPackageItemReference[] Articles { get; protected set; }
    }

    public class DocumentPackageItemReference
    {
        public DocumentPackageItemReference(string title, string path)
        {
            Title = title;
            Path = path;
        }

        public string Title { get; set; }
        /// <summary>
        /// Path can be changed only inside this class or its subclasses, while Title stays freely
        /// settable.
        /// </summary>
        public string Path { get; protected set; }
    }
}
