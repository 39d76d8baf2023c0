/*
 * A list box item that sizes itself from its available width times HeightProportion when it has a
 * DataContext; otherwise it measures like a plain ListBoxItem.
 */
using System.Windows;
using System.Windows.Controls;

namespace SOLVARIO.UI
{
    public class PDListBoxItem : ListBoxItem
    {
        public double? HeightProportion
        {
            get; set;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (DataContext != null)
            {
                if (HeightProportion != null)
                {
                    // Example: width 200 with proportion 0.5 gives 200×100. The base measure still
                    // runs for the content, but its result is discarded.
                    var size = new Size(constraint.Width, constraint.Width * HeightProportion.Value);
                    base.MeasureOverride(size);

                    return size;
                }
            }

            return base.MeasureOverride(constraint);
        }
    }
}
