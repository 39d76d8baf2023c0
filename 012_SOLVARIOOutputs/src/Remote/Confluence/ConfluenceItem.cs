/*
 * Models a node of a Confluence tree, with a space at the root and pages below, linked through
 * Parent and Children. Code walks upward to find the root space or to build a path string. It
 * walks downward with a depth-first name search, which ConfluenceUploader uses to pick free page
 * titles.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SOLVARIO.Outputs.Remote.Confluence
{
    public class ConfluenceItem
    {
        /// <summary>
        /// Cache for UserPath, built on first read and not refreshed if Name or Parent change
        /// later.
        /// </summary>
        private string _userPath;


        public ConfluenceItem(string name, System.Uri uri, ConfluenceItem parent)
            : this(null, name, uri, parent, null)
        {
        }

        public ConfluenceItem(object id, string name, System.Uri uri, ConfluenceItem parent, ConfluenceItem[] children)
        {
            Id = id;
            Name = name;
            Uri = uri;
            Parent = parent;
            // Null children become an empty array so FindItem can iterate without a check.
            Children = children ?? new ConfluenceItem[0];
        }


        public object Id { get; protected internal set; }

        public string Name { get; protected internal set; }

        public ConfluenceItem Parent { get; protected internal set; }

        public ConfluenceItem[] Children { get; protected internal set; }

        public bool Exists { get { return Id != null; } }
        
        public System.Uri Uri { get; protected internal set; }

        public string UserPath
        {
            get
            {
                if (string.IsNullOrEmpty(_userPath))
                {
                    _userPath = BuildUserPath();
                }
                return _userPath;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public ConfluenceItem[] GetPathStack()
        {
            var stack = new List<ConfluenceItem>();

            for (var chain = this; chain != null; chain = chain.Parent)
            {
                stack.Add(chain);
            }

            // Items were collected from this item up to the root, so reversing puts the root first
            // and this item last.
            stack.Reverse();

            return stack.ToArray();
        }

        public ConfluenceSpace GetSpace()
        {
            // A space itself has no parent and gets null. Otherwise the topmost ancestor is cast,
            // so the tree must be rooted at a ConfluenceSpace.
            if (Parent == null) return null;

            var root = this;
            for (; root.Parent != null; root = root.Parent) ;

            return (ConfluenceSpace)root;
        }

        public ConfluenceItem FindItem(string name, ConfluenceItem exclude)
        {
            if (Name == name) return this;

            foreach (var child in Children)
            {
                // Names are compared with ordinal equality in pre-order. Reaching exclude among
                // the children ends the search below this item with null, leaving later siblings
                // unchecked.
                if (child == exclude) return null;

                var item = child.FindItem(name, exclude);

                if (item != null) return item;
            }

            return null;
        }

        protected string BuildUserPath()
        {
            var pathSb = new StringBuilder();

            for (var parent = this; parent != null; parent = parent.Parent)
            {
                // Each ancestor is prepended, e.g. page P under space S gives \S\P\ with the
                // Windows separator.
                pathSb.Insert(0, Path.DirectorySeparatorChar);
                pathSb.Insert(0, parent.Name);
            }

            pathSb.Insert(0, Path.DirectorySeparatorChar);

            return pathSb.ToString();
        }
    }
}
