using System.Windows;

namespace SOLVARIO.Controls.ColorPicker
{
    /// <summary>
    /// Colour picker for shape fill (with "no fill"), driven by FillColorPickerModel.
    /// </summary>
    public class FillColorPicker : ColorPickerBase
    {
        static FillColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FillColorPicker), new FrameworkPropertyMetadata(typeof(FillColorPicker)));
        }

        public new FillColorPickerModel Model
        {
            get { return (FillColorPickerModel)base.Model; }
        }

        protected override ColorPickerBaseModel GetViewModel()
        {
            return new FillColorPickerModel();
        }
    }
}
