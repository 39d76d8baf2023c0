/*
 * Names the template formats, with None as the default zero value.
 */
namespace SOLVARIO.Outputs
{
    /// <summary>
    /// Template types
    /// </summary>
    public enum TemplateType
    {
        None,

        Word,

        Html,

        Xml,

        Pdf,

        Dita,
        
        Confluence
    }
}
