using System.Windows.Media;

namespace SOLVARIO.Controls
{
    /// <summary>
    /// A drawing that holds text in its font options and can be edited in place.
    /// </summary>
    public interface ITextSupport
    {
        bool Applyable { get; }
        FontOptions FontOptions { get; set; }
        bool IsEditing { get; }
        Visual EditingVisual { get; }
    }
}
