/*
 * A file-like repository item with a MIME type and a container parent. The name-only constructor
 * leaves Id null, so the item does not exist until created.
 */
namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class RepositoryResource : RepositoryItem
    {
        public RepositoryResource(string name, string mimeType, RepositoryContainer parent) :
            this(null, name, mimeType, parent)
        {
        }

        public RepositoryResource(string id, string name, string mimeType, RepositoryContainer parent) : base(id, name, parent)
        {
            MimeType = mimeType;
        }

        public new RepositoryContainer Parent
        {
            get
            {
                return (RepositoryContainer)base.Parent;
            }

            set
            {
                base.Parent = value;
            }
        }

        public string MimeType { get; protected set; }
    }
}
