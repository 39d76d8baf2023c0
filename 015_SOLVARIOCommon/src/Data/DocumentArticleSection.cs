/*
 * A section with a Guid id and a title; the id type matches DocumentArticleStep.SectionId.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class DocumentArticleSection
    {
        public DocumentArticleSection(Guid id, String title)
        {
            Id = id;
            Title = title;
        }

        public Guid Id { get; set; }

        public String Title { get; set; }
    }
}
