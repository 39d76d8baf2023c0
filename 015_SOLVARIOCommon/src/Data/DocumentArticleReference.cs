/*
 * Reference to an article by title, path, modification time and draft flag; the path can be set
 * only at construction or by subclasses.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class DocumentArticleReference
    {
        public DocumentArticleReference(string title, string path, DateTime modifiedAt, bool isDraft)
        {
            Title = title;
            Path = path;
            ModifiedAt = modifiedAt;
            IsDraft = isDraft;
        }

        public String Title { get; set; }

        public String Path { get; protected set; }

        public DateTime ModifiedAt { get; set; }

        public bool IsDraft { get; set; }
    }
}
