/*
 * Job options for a Word export of one document with a chosen template. Unlike the PDF and XML job
 * options, it takes a full output file path rather than a primary file name.
 */
using SOLVARIO.Core.Models;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Local.Word
{
    public class WordLocalJobOptions : LocalJobOptions
    {
        public WordLocalJobOptions(Document document, TemplateInfo template, string outputFilePath)
        {
            Document = document;
            Template = template;
            OutputFilePath = outputFilePath;
        }

        public Document Document { get; private set; }
        public TemplateInfo Template { get; private set; }
        public string OutputFilePath { get; private set; }
    }
}
