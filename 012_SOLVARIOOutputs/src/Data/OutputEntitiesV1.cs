/*
 * Options and result types for the V1 article mapping. Ids are kept as strings, and sections and
 * steps refer to each other through Section and Steps.
 */
using System.ComponentModel;

namespace SOLVARIO.Outputs.Data
{
    public class OutputArticleV1MapOptions
    {
        public OutputArticleV1MapOptions()
        {
            // A format is set by default, so V1 uses bare file names unless the format is cleared
            // to null.
            ImagePathFormat = "{0}";
        }

        public string ImagePathFormat { get; set; }

        [DefaultValue(false)]
        public bool BackslashInPath { get; set; }

        public string BaseDirectory { get; set; }

    }

    public class OutputArticleV1Section
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public OutputArticleV1Step[] Steps { get; set; }

    }

    public class OutputArticleV1Step
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ImagePath { get; set; }

        public OutputArticleV1Section Section { get; set; }

    }
}
