using Ionic.Zip;

namespace SOLVARIO.Common.FileSystem.Data
{
    public interface IDocumentFileRW
    {
        /// <summary>
        /// Открывает документ из архива по заданному пути.
        /// </summary>
        /// <param name="fileName">Путь к файлу, из которого нужно считать данные.</param>
        /// <param name="metadata">Ссылка на метаданные для считанного документа.</param>
        /// <returns>Документ, хранящий данные документов.</returns>
        DocumentFileBase Open(string fileName, DocumentFileMetadata metadata);

        /// <summary>
        /// Reads from a zip that is already open, instead of opening one by path.
        /// </summary>
        DocumentFileBase Open(ZipFile zip, DocumentFileMetadata metadata);

        /// <summary>
        /// Writes the document entries into the given zip; saving the zip is left to the caller.
        /// </summary>
        void Write(ZipFile zip, DocumentFileBase document);
    }
}
