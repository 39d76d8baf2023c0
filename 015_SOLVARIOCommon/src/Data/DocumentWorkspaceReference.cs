/*
 * Mutable record for one workspace entry: title, path, a flag marking it as the current one, and
 * its last modification time.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class DocumentWorkspaceReference
    {
        public DocumentWorkspaceReference(string title, string path, bool isCurrent, DateTime modifiedAt)
        {
            Title = title;
            Path = path;
            IsCurrent = isCurrent;
            ModifiedAt = modifiedAt;
        }

        public string Title { get; set; }

        public string Path { get; set; }

        public bool IsCurrent { get; set; }

        public DateTime ModifiedAt { get; set; }
    }
}
