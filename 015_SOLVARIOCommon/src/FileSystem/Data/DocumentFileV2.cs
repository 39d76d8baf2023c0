/*
 * Holds a version 2 document as read from its zip: its sections, options such as title and author,
 * a name and a media folder.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
    public class DocumentFileV2 : DocumentFileBase
    {
        public DocumentFileV2()
        {
            // Version is fixed here and has a protected setter; Options starts non-null until a
            // reader replaces it.
            Version = DocumentFile2Version.Version2;
            Options = new DocumentFile2Options();
        }

        public DocumentFile2Section[] Sections { get; set; }
        public DocumentFile2Options Options { get; set; }
        public DocumentFile2Version Version { get; protected set; }
        public string Name { get; set; }
        public string MediaDir { get; set; }
    }
}
