/*
 * Rendering engines a template can use, with None as the zero default.
 */
namespace SOLVARIO.Common.Data.Template
{
    public enum TemplateEngine
    {
        None = 0,

        Razor = 1,

        Xsl = 2,

        Word = 3,

        Pdf = 4,
    }
}
