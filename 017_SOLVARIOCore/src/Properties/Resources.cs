namespace SOLVARIO.Core.Properties
{
    /// <summary>Texts of this assembly (English).</summary>
    internal static class Resources
    {
        /// <summary>
        /// Fixed English text with no culture lookup.
        /// </summary>
        internal static string DefaultDocumentSettings_DefaultAbstract { get { return "Document abstract"; } }
        internal static string DefaultDocumentSettings_DefaultDocumentSettings_ValteVik_Document { get { return "ValteVik Document"; } }
    }
}
