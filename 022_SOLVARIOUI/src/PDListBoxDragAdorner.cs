/*
 * Draws a copy of dragged data, rendered through a DataTemplate, in an AdornerLayer on top of the
 * adorned element. The constructor adds the adorner to the given layer, so it shows at once, and
 * Destroy takes it off that same layer. During a drag the caller feeds UpdatePosition, which
 * stores shifted offsets and asks the layer to refresh. The layer then calls GetDesiredTransform,
 * which appends that translation after the base transform. The single ContentPresenter is the only
 * visual child and sets the adorner's size.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SOLVARIO.UI
{
    /// <summary>
    /// Represents drag-adorner for dragging items from listbox.
    /// </summary>
    public class PDListBoxDragAdorner : Adorner
    {
        private readonly ContentPresenter _contentPresenter;
        private readonly AdornerLayer _adornerLayer;
        private double _leftOffset;
        private double _topOffset;

        public PDListBoxDragAdorner(object data, DataTemplate dataTemplate, UIElement adornedElement, AdornerLayer adornerLayer) : base(adornedElement)
        {
            // Clipping is turned off on the adorner, its layer and the presenter so the preview
            // can draw outside the adorned element's bounds.
            IsClipEnabled = false;
            ClipToBounds = false;
            _adornerLayer = adornerLayer;
            _adornerLayer.ClipToBounds = false;

            _contentPresenter = new ContentPresenter { Content = data, ContentTemplate = dataTemplate, ClipToBounds = false};

            // Adding itself here makes the adorner live as soon as it is constructed; Destroy is
            // the matching removal.
            _adornerLayer.Add(this);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _contentPresenter.Measure(constraint);
            return _contentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
        protected override Visual GetVisualChild(int index)
        {
            return _contentPresenter;
        }
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Example: UpdatePosition(100, 50) stores offsets 93 and 38. Update then makes the layer
        /// call GetDesiredTransform again, which moves the preview by that translation.
        /// </summary>
        public void UpdatePosition(double left, double top)
        {
            _leftOffset = left - 7; // -7 is a margin of lb.item, see: itemMargin.png
            _topOffset = top - 12; // -12 is a top padding of lb.item

            if (_adornerLayer != null)
            {
                _adornerLayer.Update(AdornedElement);
            }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            return new GeneralTransformGroup
            {
                Children =
                    {
                        base.GetDesiredTransform(transform),
                        new TranslateTransform
                        (
                            _leftOffset,
                            _topOffset
                        )
                    }
            };
        }

        public void Destroy()
        {
            _adornerLayer.Remove(this);
        }
    }
}
