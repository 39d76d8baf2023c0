/*
 * A manual chapter: a Guid id fixed after construction except for subclasses, a title, and article
 * references kept as the given array.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class DocumentManualChapter
    {
        public DocumentManualChapter(Guid id, String title, DocumentArticleReference[] articles)
        {
            Id = id;
            Title = title;
            Articles = articles;
        }

        public Guid Id { get; protected set; }

        public String Title { get; set; }

        public DocumentArticleReference[] Articles { get; set; }
    }
}
