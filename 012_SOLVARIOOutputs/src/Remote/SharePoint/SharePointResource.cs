/*
 * Leaf node of the SharePoint tree that carries a MIME type and always hangs under a container.
 */
namespace SOLVARIO.Outputs.Remote.SharePoint
{
    public class SharePointResource : SharePointItem
    {
        public SharePointResource(string name, string mimeType, SharePointContainer parent) : this(null, name, mimeType, parent)
        {
        }

        public SharePointResource(string id, string name, string mimeType, SharePointContainer parent) : base(id, name, parent)
        {
            MimeType = mimeType;
        }

        /// <summary>
        /// Hides the base Parent with a typed view; the getter casts, so a non-container parent set
        /// through the base property throws InvalidCastException.
        /// </summary>
        public new SharePointContainer Parent
        {
            get
            {
                return (SharePointContainer) base.Parent;
            }
            set
            {
                base.Parent = value;
            }
        }

        public string MimeType { get; protected set; }
    }
}
