namespace SOLVARIO.UI.Properties
{
    /// <summary>
    /// Tool cursors of the drawing editor: the same placeholder cursors as the controls'.
    /// </summary>
    public class Resources : SOLVARIO.Controls.Properties.Resources
    {
    }
}
