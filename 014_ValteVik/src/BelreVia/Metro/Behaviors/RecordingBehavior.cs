/*
 * Pauses the screenshot recorder while the mouse is over the element and resumes it when the mouse
 * leaves. The recorder is resolved from the runtime IoC container at construction, except in the
 * designer.
 */
namespace BelreVia.Metro.Behaviors
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using SOLVARIO.Capturing;
    using SOLVARIO.Common;
    using Se7enRedLines.UI;

    public class RecordingBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Stays null in design mode. The handlers' catch blocks then log the exception the call
        /// raises.
        /// </summary>
        private IScreenshotRecorder _recorder;

        public RecordingBehavior()
        {
            if (!UIEnvironment.IsInDesignMode)
            {
                // Resolved once per behavior instance, so every hover event uses the same
                // recorder.
                _recorder = PDRuntimeContext.Current.IoC.Resolve<IScreenshotRecorder>();
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseEnter += OnMouseEnter;
            AssociatedObject.MouseLeave += OnMouseLeave;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseEnter -= OnMouseEnter;
            AssociatedObject.MouseLeave -= OnMouseLeave;
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Errors from the recorder are logged and swallowed, so they never escape into mouse
            // event handling.
            try
            {
                _recorder.Pause();                
            }
            catch (Exception ex)
            {
                PDLog.Error(ex);
            }            
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            try
            {                
                // Resume pairs with the Pause in OnMouseEnter; each leave follows an enter on the
                // same element.
                _recorder.Resume();
            }
            catch ( Exception ex)
            {
                PDLog.Error(ex);
            }            
        }

    }
}
