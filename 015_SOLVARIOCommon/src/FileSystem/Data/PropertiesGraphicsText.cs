/*
 * A text box shape whose general ObjectColor reads and writes TextColor instead of the outline
 * color.
 */
using System.Windows;
using System.Windows.Media;

namespace SOLVARIO.Common.FileSystem.Data
{
    public class PropertiesGraphicsText : PropertiesGraphicsRectangleBase
    {       
        public override Color ObjectColor { get { return TextColor; } set { TextColor = value; } }
    }
}
