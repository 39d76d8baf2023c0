/*
 * Wraps the finished Word file's path by passing it to SingleFileExportResult.
 */
using SOLVARIO.Common.Data;

namespace SOLVARIO.Outputs.Local.Word
{
    public class WordExportResult : SingleFileExportResult
    {

        public WordExportResult(string outputFilePath) : base(outputFilePath)
        {

        }


    }
}
