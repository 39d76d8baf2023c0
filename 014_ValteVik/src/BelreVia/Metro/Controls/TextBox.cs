namespace BelreVia.Metro.Controls
{
    /// <summary>
    /// Text box of the app's views (the recording window's title and description fields).
    /// </summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
    }
}
