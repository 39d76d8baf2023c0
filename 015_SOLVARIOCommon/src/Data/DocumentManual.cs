/*
 * Manual document with a title, description, author and chapters on top of DocumentBase.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class DocumentManual : DocumentBase
    {
        public DocumentManual(String title, String description, DocumentAuthor author, DocumentManualChapter[] chapters, DocumentMetadata metadata, string rootDir)
            : base(metadata, rootDir)
        {
            // Unlike DocumentArticle, nothing here defaults null arguments, so Chapters, Author
            // and the strings may be null.
            Title = title;
            Description = description;
            Author = author;
            Chapters = chapters;
        }

        public String Title { get; set; }

        public String Description { get; set; }

        public DocumentAuthor Author { get; set; }

        public DocumentManualChapter[] Chapters { get; set; }
    }
}
