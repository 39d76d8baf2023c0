using System.Windows.Media;

namespace SOLVARIO.Controls
{
    /// <summary>
    /// A drawing that works on the canvas image (the blur).
    /// </summary>
    public interface IImageSourceSupport
    {
        ImageSource ImageSource { get; set; }
    }
}
