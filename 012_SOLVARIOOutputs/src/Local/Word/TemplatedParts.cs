/*
 * Holds six template parts for Word output, one for each area such as section start, slide and
 * document title. Each part is created in the constructor, so none starts null, and the private
 * setters keep the same instances for the object's lifetime.
 */
namespace SOLVARIO.Outputs.Local.Word
{
    public class TemplatedParts
    {
        public TemplatedParts()
        {
            SectionStart = new TemplatePart();
            SectionEnd = new TemplatePart();
            Slide = new TemplatePart();
            DocTitle = new TemplatePart();
            DocAuthor = new TemplatePart();
            DocAbstract = new TemplatePart();
        }

        public TemplatePart SectionStart { get; private set; }
        public TemplatePart SectionEnd { get; private set; }
        public TemplatePart Slide { get; private set; }
        public TemplatePart DocTitle { get; private set; }
        public TemplatePart DocAuthor { get; private set; }
        public TemplatePart DocAbstract { get; private set; }
    }
}
