/*
 * Plain data model of a document for XML templates: a title, author, description, its sections and
 * a flat list of steps. Sections list their steps and each step points back to its section; both
 * links are plain properties that whoever builds the model must set.
 */
namespace SOLVARIO.Outputs.Local.Xml
{
    public class XmlTemplateModel
    {
        public string Title { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }

        public Section[] Sections { get; set; }
        public Step[] Steps { get; set; }

        public class Step
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string ImagePath { get; set; }

            public Section Section { get; set; }
        }

        public class Section
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public Step[] Steps { get; set; }
        }
    }
}
