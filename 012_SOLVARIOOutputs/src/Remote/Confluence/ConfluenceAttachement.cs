/*
 * Holds one file to attach to a Confluence page: its file name, owning page, raw bytes and MIME
 * type. All are set in the constructor, and afterwards only subclasses can change them.
 */
namespace SOLVARIO.Outputs.Remote.Confluence
{
    public class ConfluenceAttachement
    {
        public ConfluenceAttachement(string fileName, ConfluencePage page, byte[] data, string contentType)
        {
            FileName = fileName;
            Page = page;
            Data = data;
            ContentType = contentType;
        }

        public string FileName { get; protected set; }

        public ConfluencePage Page { get; protected set; }

        public byte[] Data { get; protected set; }

        public string ContentType { get; protected set; }
    }
}
