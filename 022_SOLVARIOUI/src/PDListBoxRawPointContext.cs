/*
 * Holds the result of resolving a point given in list box coordinates. It carries the element and
 * data directly under the point with its relative position, plus the closest item or group
 * element, its data and its position. The constructor sets all six values, and the setters are
 * protected, so only derived types can change them.
 */
using System.Windows;
using System.Windows.Controls;

namespace SOLVARIO.UI
{
    /// <summary>
    /// Describes context of a raw point (relative to listbox).
    /// </summary>
    public class PDListBoxRawPointContext
    {
        public PDListBoxRawPointContext(FrameworkElement elementUnderPoint, object dataUnderPoint, PDListBoxPointRelativePositions relativePosition, FrameworkElement closestElementUnderPoint, object closestDataUnderPoint, PDListBoxPointRelativePositions closestRelativePosition)
        {
            ElementUnderPoint = elementUnderPoint;
            DataUnderPoint = dataUnderPoint;
            RelativePosition = relativePosition;
            ClosestElementUnderPoint = closestElementUnderPoint;
            ClosestDataUnderPoint = closestDataUnderPoint;
            ClosestRelativePosition = closestRelativePosition;
        }

        public FrameworkElement ElementUnderPoint
        {
            get; protected set; 
        }

        public object DataUnderPoint
        {
            get; protected set;
        }

        public PDListBoxPointRelativePositions RelativePosition
        {
            get; protected set; 
        }

        /// <summary>
        /// GetRawPointContext leaves this and ClosestDataUnderPoint null, with
        /// ClosestRelativePosition None, when the point hits an item or group directly. When it
        /// falls back to the list box, it fills these instead.
        /// </summary>
        public FrameworkElement ClosestElementUnderPoint
        {
            get; protected set;
        }

        public object ClosestDataUnderPoint
        {
            get; protected set;
        }

        public PDListBoxPointRelativePositions ClosestRelativePosition
        {
            get; protected set;
        }
    }
}
