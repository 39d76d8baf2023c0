/*
 * Records which element had its margin widened, by how much and on which side, so
 * CleanupLastMoveContext can subtract exactly that amount later.
 */
using System.Windows;

namespace SOLVARIO.UI
{
    public class PDListBoxDragDropMoveContext
    {
        public PDListBoxDragDropMoveContext(FrameworkElement element, double offset,
            PDListBoxPointRelativePositions relativePosition)
        {
            Element = element;
            Offset = offset;
            RelativePosition = relativePosition;
        }

        public FrameworkElement Element { get; protected set; }

        public double Offset { get; protected set; }

        public PDListBoxPointRelativePositions RelativePosition { get; protected set; }
    }
}
