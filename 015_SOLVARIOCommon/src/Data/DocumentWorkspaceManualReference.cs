/*
 * Reference to a manual in a workspace: title, path and modification time, with the path set only
 * at construction or by subclasses.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class DocumentWorkspaceManualReference
    {
        public DocumentWorkspaceManualReference(string title, string path, DateTime modifiedAt)
        {
            Title = title;
            Path = path;
            ModifiedAt = modifiedAt;
        }

        public String Title { get; set; }

        public String Path { get; protected set; }

        public DateTime ModifiedAt { get; set; }
    }
}
