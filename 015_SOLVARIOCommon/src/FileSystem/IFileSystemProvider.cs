/*
 * Contract for opening a document by file name and saving one; Save and GetMetadata both return
 * DocumentMetadata.
 */
using SOLVARIO.Common.Data;

namespace SOLVARIO.Common.FileSystem
{
    public interface IFileSystemProvider
    {
        DocumentBase Open(string fileName);

        DocumentMetadata Save(string fileName, DocumentBase document);

        DocumentMetadata GetMetadata(string fileName);
    }
}
