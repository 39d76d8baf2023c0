namespace SOLVARIO.Outputs.Remote.SharePoint
{
    /// <summary>
    /// A list or folder node. A container with a null Parent is treated as a list, and the API
    /// methods then use the list's root folder.
    /// </summary>
    public class SharePointContainer : SharePointItem
    {
        /// <summary>
        /// Children start empty and Id starts null, so Exists is false.
        /// </summary>
        public SharePointContainer(string name, SharePointContainer parent) : this(null, name, parent, new SharePointItem[] {})
        {
        }

        public SharePointContainer(string id, string name, SharePointContainer parent) : this(id, name, parent, null)
        {
        }

        public SharePointContainer(string id, string name, SharePointContainer parent, SharePointItem[] children) : base(id, name, parent)
        {
            Children = children ?? new SharePointItem[] {};
        }

        /// <summary>
        /// Hides the base Parent. The cast throws if a non-container was assigned through the base
        /// property.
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

        /// <summary>
        /// Gets or sets the URL relative to the sharepoint site (i.e. /Shared Files/)
        /// </summary>
        public string RelativeUrl { get; set; }

        public SharePointItem[] Children { get; set; }

        /// <summary>
        /// Depth-first search by name that checks this container first. Reaching exclude among the
        /// children returns null for this level and skips its later siblings. A parent's loop still
        /// goes on to its next child.
        /// </summary>
        public SharePointItem FindItem(string name, SharePointItem exclude)
        {
            // Check self
            if (Name == name)
            {
                return this;
            }

            // Check children
            foreach (var child in Children)
            {
                // Stop search on exclude
                if (child == exclude)
                {
                    return null;
                }

                // Containers need to teach self and their children
                if (child is SharePointContainer)
                {
                    var item = (child as SharePointContainer).FindItem(name, exclude);

                    // If it was found, stop the search and return item
                    if (item != null)
                    {
                        return item;
                    }
                }
                // Resources/others can just be checked
                else
                {
                    // If it was found, stop the search and return item
                    if (child.Name == name)
                    {
                        return child;
                    }
                }
            }

            // Nothing was found
            return null;
        }
    }
}
