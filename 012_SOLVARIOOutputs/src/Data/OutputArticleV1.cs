/*
 * Plain data holder for an article: a title, an author, a description, arrays of sections and
 * steps, and a base directory string.
 */
namespace SOLVARIO.Outputs.Data
{
    public class OutputArticleV1 : OutputDocumentBase
    {
        public string Title { get; set; }

        public string Author { get; set; }

        public string Description { get; set; }

        public OutputArticleV1Section[] Sections { get; set; }

        public OutputArticleV1Step[] Steps { get; set; }

        public string BaseDirectory { get; set; }
    }
}
