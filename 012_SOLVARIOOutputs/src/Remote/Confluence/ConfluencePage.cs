/*
 * A page node in the Confluence tree whose id is a long.
 */
namespace SOLVARIO.Outputs.Remote.Confluence
{
    public class ConfluencePage : ConfluenceItem
    {
        /// <summary>
        /// Pages built from just a name and parent get id 0 and no Uri.
        /// </summary>
        public ConfluencePage(string name, ConfluenceItem parent)
            : this(0, name, null, parent, null)
        {
        }

        public ConfluencePage(long id, string name, System.Uri uri, ConfluenceItem parent)
            : this(id, name, uri, parent, null)
        {
        }

        public ConfluencePage(long id, string name, System.Uri uri, ConfluenceItem parent, ConfluenceItem[] children)
            : base(id, name, uri, parent, children)
        {
        }

        /// <summary>
        /// Hides the base object id; any base value that is not a boxed long reads as 0.
        /// </summary>
        public long Id { get { return (base.Id is long) ? (long)base.Id : 0; } protected internal set { base.Id = value; } }
    }
}
