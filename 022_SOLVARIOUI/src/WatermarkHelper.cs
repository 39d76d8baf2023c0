/*
 * Registers two attached properties, Watermark (any object) and WatermarkTemplate (a
 * DataTemplate), each defaulting to null. Neither property has a change callback, so this class
 * only stores the values for whatever reads or binds them.
 */
using System.Windows;

namespace SOLVARIO.UI
{
    /// <summary>
    /// Provides helper extension for setting watermark.
    /// </summary>
    public class WatermarkHelper
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.RegisterAttached("Watermark", typeof(object), typeof(WatermarkHelper), new PropertyMetadata(default(object)));

        public static readonly DependencyProperty WatermarkTemplateProperty =
            DependencyProperty.RegisterAttached("WatermarkTemplate", typeof(DataTemplate), typeof(WatermarkHelper),
            new PropertyMetadata(default(DataTemplate)));

        /// <summary>
        /// These Get/Set pairs follow the static accessor naming that XAML needs in order to find
        /// attached properties. Each one passes the element straight to SetValue or GetValue, so a
        /// null element throws.
        /// </summary>
        public static void SetWatermarkTemplate(UIElement element, DataTemplate value)
        {
            element.SetValue(WatermarkTemplateProperty, value);
        }

        public static DataTemplate GetWatermarkTemplate(UIElement element)
        {
            return (DataTemplate)element.GetValue(WatermarkTemplateProperty);
        }

        public static void SetWatermark(UIElement element, object value)
        {
            element.SetValue(WatermarkProperty, value);
        }

        public static object GetWatermark(UIElement element)
        {
            return element.GetValue(WatermarkProperty);
        }

    }
}
