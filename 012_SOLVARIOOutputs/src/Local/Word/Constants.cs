namespace SOLVARIO.Outputs.Local.Word
{
    /// <summary>
    /// Statuses for templates parser
    /// </summary>
    internal enum TemplaParserStatusV1
    {
        None,

        SectionStart,

        SectionEnd,

        Slide
    }

    /// <summary>
    /// Statuses for the V3 templates parser (manual, chapter and article blocks)
    /// </summary>
    internal enum TemplaParserStatusV3
    {
        None,
        ChapterStart,
        ArticleStart,
        SectionStart,
        Slide,
        SectionEnd,
        ArticleEnd,
        ChapterEnd
    }

    /// <summary>
    /// Templates definitions
    /// </summary>
    public static class WordExportingConstants
    {
        /// <summary>
        /// Document author
        /// </summary>
        public const string DocAuthor = "{DocumentAuthor}";

        /// <summary>
        /// Document title
        /// </summary>
        public const string DocTitle = "{DocumentTitle}";

        /// <summary>
        /// Document desc
        /// </summary>
        public const string DocDescription = "{DocumentDescription}";

        /// <summary>
        /// Section title
        /// </summary>
        public const string SectionTitle = "{SectionTitle}";

        /// <summary>
        /// Step Title
        /// </summary>
        public const string StepTitle = "{SlideTitle}";

        /// <summary>
        /// Step image
        /// </summary>
        public const string StepImage = "{SlideImage}";

        /// <summary>
        /// Step desc.
        /// </summary>
        public const string StepDescription = "{SlideDescription}";

        /// <summary>
        /// Start template section layout
        /// </summary>
        public const string SectionLayoutStart = "{StartSectionLayout}";

        /// <summary>
        /// End template section layout
        /// </summary>
        public const string SectionLayoutEnd = "{EndSectionLayout}";

        /// <summary>
        /// Start template step layout
        /// </summary>
        public const string SlideLayoutStart = "{StartSlideLayout}";

        /// <summary>
        /// End template step layout
        /// </summary>
        public const string SlideLayoutEnd = "{EndSlideLayout}";

        /// <summary>
        /// Placeholder delimiters; every token above starts with PlhStart and ends with PlhEnd.
        /// </summary>
        public const string PlhStart = "{";
        public const string PlhEnd = "}";
    }
}
