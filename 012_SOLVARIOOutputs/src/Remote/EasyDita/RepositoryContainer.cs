/*
 * A folder in the repository tree whose Children are held locally and are not serialized. FindItem
 * searches that cached subtree by name.
 */
using System.Runtime.Serialization;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    [DataContract(Name = "folder")]
    public class RepositoryContainer : RepositoryItem
    {
        /// <summary>
        /// The name-only form leaves Id null, so the container does not exist until created.
        /// </summary>
        public RepositoryContainer(string name, RepositoryContainer parent) :
            this(null, name, parent, new RepositoryItem[0])
        {
        }

        public RepositoryContainer(string id, string name, RepositoryContainer parent) :
            this(id, name, parent, null)
        {
        }

        public RepositoryContainer(string id, string name, RepositoryContainer parent, RepositoryItem[] children) : 
            base(id, name, parent)
        {
            Children = children ?? new RepositoryItem[0];
        }

        /// <summary>
        /// Narrows the inherited Parent to a container. A non-container parent set through the base
        /// property makes this cast throw InvalidCastException.
        /// </summary>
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

        [IgnoreDataMember]
        public RepositoryItem[] Children { get; set; }

        /// <summary>
        /// Depth-first search of the cached tree. A container matches on its own Name, while
        /// resources are compared while scanning. Reaching exclude ends the scan of that
        /// container's remaining children with null, and the caller's search continues with the
        /// next sibling of that container.
        /// </summary>
        public RepositoryItem FindItem(string name, RepositoryItem exclude)
        {
            if (Name == name)
            {
                return this;
            }

            foreach (RepositoryItem item in Children)
            {
                if (item == exclude)
                {
                    return null;
                }

                if (item is RepositoryContainer)
                {
                    RepositoryItem result = (item as RepositoryContainer).FindItem(name, exclude);

                    if (result != null)
                    {
                        return result;
                    }
                }
                else
                {
                    if (item.Name == name)
                    {
                        return item;
                    }
                }
            }

            return null;
        }
    }
}
