namespace SOLVARIO.Controls.Buttons
{
    /// <summary>
    /// Drop-down button of the article ribbon (the effect list); it behaves as <see cref="DropDownButton"/>.
    /// </summary>
    public class PDDropdown : DropDownButton
    {
    }
}
