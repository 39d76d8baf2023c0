/*
 * Article document holding a title, description, author, sections, steps and a media directory on
 * top of DocumentBase.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class DocumentArticle : DocumentBase
    {
        public DocumentArticle(String title, String description, DocumentAuthor author, DocumentArticleSection[] sections,
            DocumentArticleStep[] steps, DocumentMetadata metadata, string rootDir, String mediaDir)
            : base(metadata, rootDir)
        {
            // Null arguments become an empty string, an author named "Unknown" or empty arrays, so
            // readers needn't null-check these. mediaDir gets no such default and may stay null.
            Title = title ?? String.Empty;
            Description = description ?? String.Empty;
            Author = author ?? new DocumentAuthor("Unknown");
            Sections = sections ?? new DocumentArticleSection[0];
            Steps = steps ?? new DocumentArticleStep[0];
            MediaDir = mediaDir;
        }

        public String Title { get; set; }

        public String Description { get; set; }

        public DocumentAuthor Author { get; set; }

        public DocumentArticleSection[] Sections { get; set; }

        public DocumentArticleStep[] Steps { get; set; }

        public String MediaDir { get; protected set; }
    }
}
