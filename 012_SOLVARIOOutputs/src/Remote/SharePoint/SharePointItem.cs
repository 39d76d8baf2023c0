/*
 * Base node for a tree of SharePoint items linked through Parent, sharing identity, naming and
 * path logic. Items not on the server have a null Id, which Exists reports as false. Path,
 * GetPathStack and GetRoot all walk the Parent chain upward.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SOLVARIO.Common;

namespace SOLVARIO.Outputs.Remote.SharePoint
{
    public abstract class SharePointItem
    {
        protected SharePointItem(string name, SharePointItem parent) : this(null, name, parent)
        {
        }

        protected SharePointItem(string id, string name, SharePointItem parent)
        {
            Id     = id;
            Name   = name;
            Parent = parent;
        }

        /// <summary>
        /// Only subclasses or code in this assembly can set it; a null or empty Id makes Exists
        /// false.
        /// </summary>
        public string Id { get; protected internal set; }

        public string Name { get; set; }

        public SharePointItem Parent { get; set; }

        public bool Exists
        {
            get
            {
                return !string.IsNullOrEmpty(Id);
            }
        }

        private string _path = null;

        /// <summary>
        /// Built by BuildPath on first read and then cached; later changes to Name or Parent do not
        /// alter a cached non-empty value.
        /// </summary>
        public string Path
        {
            get
            {
                if (string.IsNullOrEmpty(_path))
                {
                    _path = BuildPath();
                }

                return _path;
            }
        }

        #region Overrides of Object

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return Name;
        }

        #endregion

        public SharePointItem[] GetPathStack()
        {
            var list = new List<SharePointItem>();

            var curItem = this;
            while(curItem != null)
            {
                list.Add(curItem);
                curItem = curItem.Parent;
            }

            list.Reverse();

            return list.ToArray();
        }

        public SharePointItem GetRoot()
        {
            if ( Parent == null ) return this;

            var item = this;
            while (item.Parent != null)
            {
                item = item.Parent;
            }

            return item;
        }

        public string GetPathRelativeTo(SharePointItem repItem)
        {
            var  fromPath = Path;
            var  toPath   = repItem.Path;

            if ( repItem is SharePointContainer )
            {
                // Must add blank folder to path, to simulate root
                toPath += System.IO.Path.DirectorySeparatorChar;
            }

            // Both paths are resolved against the same absolute base URI, so GetRelativePathToFile
            // compares two absolute URIs.
            return PathExtensions.GetRelativePathToFile(new Uri(new Uri("http://sharepoint.com"), fromPath).ToString(),
                                                        new Uri(new Uri("http://sharepoint.com"), toPath).ToString());
        }

        /// <summary>
        /// Prepends each name up the chain with Path.Combine and adds a leading separator. For
        /// example, Docs, Reports and a.pdf give \Docs\Reports\a.pdf with the Windows separator. A
        /// null Name throws.
        /// </summary>
        protected string BuildPath()
        {
            var curPath = "";
            // Build fake path
            for (var curItem = this; curItem != null; curItem = curItem.Parent)
            {
                curPath = System.IO.Path.Combine(curItem.Name, curPath);
            }

            return System.IO.Path.DirectorySeparatorChar + curPath;
        }
    }
}
