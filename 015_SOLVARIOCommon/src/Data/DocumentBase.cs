/*
 * Common base for documents: metadata, root directory and a file path mirrored into the metadata.
 */
namespace SOLVARIO.Common.Data
{
    public abstract class DocumentBase
    {
        private string _originalFilePath;

        protected DocumentBase(DocumentMetadata metadata, string rootDir)
        {
            Metadata = metadata;
            RootDir = rootDir;
        }

        public string OriginalFilePath
        {
            get { return _originalFilePath; }
            set
            {
                // Setting this writes Metadata.Path too, so Metadata must be non-null first.
                // Assigning a new Metadata later does not carry the path over.
                _originalFilePath = value;
                Metadata.Path = _originalFilePath;
            }
        }

        public string RootDir { get; protected set; }

        public DocumentMetadata Metadata { get; set; }
    }
}
