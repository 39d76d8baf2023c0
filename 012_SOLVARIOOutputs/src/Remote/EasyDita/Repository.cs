/*
 * A top-level container with no parent. Using the name as the id, as the one-argument constructor
 * does, makes it count as existing whenever the name is non-empty.
 */
using System.Runtime.Serialization;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    [DataContract(Name = "repository")]
    public class Repository : RepositoryContainer
    {
        public Repository(string name) :
            this(name, name, null)
        {
        }

        public Repository(string id, string name) :
            this(id, name, null)
        {
        }

        public Repository(string id, string name, RepositoryItem[] children) : 
            base(id, name, null, children)
        {
        }

        public Branch Branch { get; set; }
    }
}
