/*
 * Options for a local Word export: the template to fill and the output file path, which also goes
 * to the LocalJobOptions base constructor. Both are set once, in the constructor.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.Job;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Local.Word
{
    public class WordJobProperties: LocalJobOptions
    {
        public WordJobProperties(IWordTemplate template, string outputFilePath):
            base(outputFilePath)
        {
            Template = template;
            OutputFilePath = outputFilePath;
        }

        public IWordTemplate Template
        { get; private set; }

        public string OutputFilePath
        { get; private set; }
    }
}
