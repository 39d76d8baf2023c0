/*
 * The base node of the repository tree, with a name, an optional server Id and a parent link.
 * Exists is true once an Id is set. Paths are built by walking parents to the root, which lets
 * GetPathRelativeTo relate any two items.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SOLVARIO.Common;
using System.Runtime.Serialization;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    [DataContract]
    public class RepositoryItem
    {
        /// <summary>
        /// Path is cached on first read and not rebuilt if Name or Parent change later, so rename
        /// or re-parent an item before reading its Path.
        /// </summary>
        private string _path;

        public RepositoryItem(string name, RepositoryItem parent) :
            this(null, name, parent)
        {
        }

        public RepositoryItem(string id, string name, RepositoryItem parent)
        {
            Id = id;
            Name = name;
            Parent = parent;
        }

        public string Id { get; protected internal set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        public RepositoryItem Parent { get; set; }
        public bool Exists { get { return !String.IsNullOrEmpty(Id); } }

        public string Path
        {
            get
            {
                if (String.IsNullOrEmpty(_path))
                {
                    _path = BuildPath();
                }

                return _path;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public RepositoryItem[] GetPathStack()
        {
            var stack = new List<RepositoryItem>();
            RepositoryItem current = this;

            while (current != null)
            {
                stack.Add(current);
                current = current.Parent;
            }

            stack.Reverse();
            
            return stack.ToArray();
        }

        public RepositoryItem GetRoot()
        {
            if (Parent == null)
            {
                return this;
            }

            RepositoryItem root = this;

            while (root.Parent != null)
            {
                root = root.Parent;
            }

            return root;
        }

        /// <summary>
        /// Resolves both paths against the same fixed http base so they compare as URIs. A
        /// container's path gets a trailing separator so it is treated as a folder rather than a
        /// file.
        /// </summary>
        public string GetPathRelativeTo(RepositoryItem repItem)
        {
            string t = Path;
            string reperItemPath = repItem.Path;
            
            if (repItem is RepositoryContainer)
            {
                reperItemPath += System.IO.Path.DirectorySeparatorChar;
            }

            return new Uri(new Uri("http://easydita.com"), t).ToString().GetRelativePathToFile(new Uri(new Uri("http://easydita.com"), reperItemPath).ToString());
        }

        /// <summary>
        /// Joins names from this item up to the root with the platform separator and prefixes one.
        /// For example, repo, docs and a.dita give \repo\docs\a.dita on Windows. A null Name makes
        /// Path.Combine throw.
        /// </summary>
        protected string BuildPath()
        {
            string path = "";
            RepositoryItem item = this;

            while (item != null)
            {
                path = System.IO.Path.Combine(item.Name, path);
                item = item.Parent;
            }

            return System.IO.Path.DirectorySeparatorChar + path;
        }
    }
}
