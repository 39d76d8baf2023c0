/*
 * Groups the six template fragments of a Word export: section start and end, slide, document
 * title, author and abstract. Each starts as an empty TemplatePart with no container, and only
 * this class can replace them.
 */
namespace SOLVARIO.Outputs.Local.Word
{
    public class TemplatedPartsV1
    {
        public TemplatedPartsV1()
        {
            SectionStart = new TemplatePart();
            SectionEnd = new TemplatePart();
            Slide = new TemplatePart();
            DocTitle = new TemplatePart();
            DocAuthor = new TemplatePart();
            DocAbstract = new TemplatePart();
        }

        public TemplatePart SectionStart
        { get; private set; }

        public TemplatePart SectionEnd
        { get; private set; }

        public TemplatePart Slide
        { get; private set; }

        public TemplatePart DocTitle
        { get; private set; }

        public TemplatePart DocAuthor
        { get; private set; }

        public TemplatePart DocAbstract
        { get; private set; }
    }
}
