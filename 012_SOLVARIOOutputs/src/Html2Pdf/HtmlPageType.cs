namespace SOLVARIO.Outputs.Html2Pdf
{
    public enum HtmlPageType
    {
        Page,
        Cover,
        ToC
    }

    /// <summary>
    /// A part of the wkhtmltopdf command line.
    /// </summary>
    public interface IOptionsCmdBuilder
    {
        string ToSwitches();
    }
}
