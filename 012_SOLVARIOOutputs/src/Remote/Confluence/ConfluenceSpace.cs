/*
 * Root node of a Confluence tree: a space always has a null parent and a string id, exposed by
 * hiding the base object id.
 */
namespace SOLVARIO.Outputs.Remote.Confluence
{
    public class ConfluenceSpace : ConfluenceItem
    {
        public ConfluenceSpace(string id, string name, System.Uri uri)
            : this(id, name, uri, null)
        {

        }

        public ConfluenceSpace(string id, string name, System.Uri uri, ConfluenceItem[] children)
            : base(id, name, uri, null, children)
        {
        }

        public string Id { get { return base.Id as string; } protected internal set { base.Id = value; } }
    }
}
