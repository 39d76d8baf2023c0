/*
 * Contract for text-bearing media that can be edited in place on a DrawingCanvas.
 */
using System.Windows.Media;
using SOLVARIO.UI.Drawing;

namespace SOLVARIO.UI.Data
{
    public interface IMediaTextSupport
    {
        UIMediaFont Font { get; }
        string Text { get; }
        bool IsEditing { get; }
        Visual EditingVisual { get; }

        void StartEditing( DrawingCanvas parent );
        void EndEditing();
    }
}
