/*
 * Pairs a WPF Color with a display title, and both properties stay writable after construction.
 */
using System.Windows.Media;

namespace SOLVARIO.Controls.ColorPicker
{
    public class ColorModel
    {
        public ColorModel(Color color, string title)
        {
            Color = color;
            Title = title;
        }

        public Color Color { get; set; }

        public string Title { get; set; }
    }
}
