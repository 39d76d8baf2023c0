namespace BelreVia.Metro.Controls
{
    /// <summary>
    /// Combo box of the export options (image quality).
    /// </summary>
    public class PDComboBox : System.Windows.Controls.ComboBox
    {
    }
}
