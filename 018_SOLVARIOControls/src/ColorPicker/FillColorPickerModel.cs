/*
 * Narrows the inherited Control to FillColorPicker by casting on every read.
 */
namespace SOLVARIO.Controls.ColorPicker
{
    public class FillColorPickerModel : ColorPickerBaseModel
    {
        protected new FillColorPicker Control { get { return (FillColorPicker)base.Control; } }
    }
}
