/*
 * One article step: id, title, description, media and an optional section id.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class DocumentArticleStep
    {
        public DocumentArticleStep(Guid id, String title, String description, DocumentArticleMedia media, Guid? sectionId)
        {
            Id = id;
            Title = title;
            Description = description;
            Media = media;
            SectionId = sectionId;
        }

        public Guid Id { get; set; }

        public String Title { get; set; }

        public String Description { get; set; }

        public DocumentArticleMedia Media { get; set; }
        
        public Guid? SectionId { get; set; }

        internal DocumentArticleStep Copy(bool generateNewId)
        {
            // MemberwiseClone is shallow, so the copy shares the same Media object, and the clone
            // helper replaces image media separately. With generateNewId false, the copy keeps the
            // same Id.
            var copy = (DocumentArticleStep)MemberwiseClone();

            if (generateNewId)
            {
                copy.Id = Guid.NewGuid();
            }

            return copy;
        }
    }
}
