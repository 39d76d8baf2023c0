namespace SOLVARIO.Outputs
{
    using System.Threading.Tasks;

    /// <summary>
    /// An interface for managing templates and exports
    /// </summary>
    public interface IExportManager
    {
        /// <summary>
        /// One template list per export format; ReloadAsync refills them all.
        /// </summary>
        TemplateInfo[] XmlTemplates { get; }

        TemplateInfo[] HtmlTemplates { get; }

        TemplateInfo[] WordTemplates { get; }

        TemplateInfo[] PdfTemplates { get; }

        TemplateInfo[] DitaTemplates {get;}

        TemplateInfo[] ConfluenceTemplates {get;}

        /// <summary>
        /// Loads all the templates of all types
        /// </summary>
        Task ReloadAsync();
    }
}
