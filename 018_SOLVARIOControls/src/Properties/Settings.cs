namespace SOLVARIO.Controls.Properties
{
    /// <summary>
    /// Fixed texts of the drawing controls.
    /// </summary>
    public class Settings
    {
        private static readonly Settings _default = new Settings();

        public static Settings Default { get { return _default; } }

        public string UnknownText { get { return "Text"; } }

        public string NoInfoInXMLFile { get { return "The XML data holds no drawings."; } }
    }
}
