/*
 * Groups one TemplatePart per placeholder at the manual, chapter, article and section levels, plus
 * one for building a slide. The constructor creates every part up front, so no property is null
 * after construction. Their private setters mean only this class can replace them.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlToOpenXml;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Data;

namespace SOLVARIO.Outputs.Local.Word
{
    public class TemplatedPartsV3
    {
        /// <summary>
        /// The container is passed on to the slide part only and is not kept on this object.
        /// </summary>
        public TemplatedPartsV3(OpenXmlPartContainer container)
        {
            this.ManualTitle = new TemplatePart();
            this.ManualAuthor = new TemplatePart();
            this.ManualDescription = new TemplatePart();

            this.ChapterTitle = new TemplatePart();
            this.ChapterStart = new TemplatePart();
            this.ChapterEnd = new TemplatePart();

            this.ArticleStart = new TemplatePart();
            this.ArticleEnd = new TemplatePart();
            this.ArticleTitle = new TemplatePart();
            this.ArticleAuthor = new TemplatePart();
            this.ArticleDescription = new TemplatePart();

            this.SectionStart = new TemplatePart();
            this.SectionEnd = new TemplatePart();

            // Slide is the only part built with the OpenXML part container; every other part is
            // created without one.
            this.Slide = new TemplatePart(container);
        }

        #region manula body

        // manual

        public TemplatePart ManualTitle { get; private set; }
        public TemplatePart ManualAuthor { get; private set; }
        public TemplatePart ManualDescription { get; private set; }

        // chapter

        public TemplatePart ChapterStart { get; private set; }
        public TemplatePart ChapterEnd { get; private set; }
        public TemplatePart ChapterTitle { get; private set; }

        // article

        public TemplatePart ArticleStart { get; private set; }
        public TemplatePart ArticleEnd { get; private set; }
        public TemplatePart ArticleTitle { get; private set; }
        public TemplatePart ArticleAuthor { get; private set; }
        public TemplatePart ArticleDescription { get; private set; }

        // sections

        public TemplatePart SectionStart { get; private set; }
        public TemplatePart SectionEnd { get; private set; }

        // build a slide

        public TemplatePart Slide { get; private set; }

        #endregion

    }
}
