/*
 * Base class for the canvas drawing tools. Each tool gets the DrawingCanvas with every mouse down,
 * move and up event and sets its cursor when asked. Subclasses publish their results through the
 * messenger that is resolved here from the runtime IoC container.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using Se7enRedLines;
using Se7enRedLines.UI;

namespace SOLVARIO.UI.Drawing
{
    public abstract class Tool
    {
        protected IMessenger _messenger;

        protected Tool()
        {
            // In design mode nothing is resolved, so _messenger stays null.
            if (!UIEnvironment.IsInDesignMode)
            {
                try
                {
                    var ioc = PDRuntimeContext.Current.IoC;
                    _messenger = ioc.Resolve<IMessenger>();
                }
                catch (Exception)
                {
                }
            }
        }

        public Guid ScopeId { get; set; }

        public abstract void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e);

        public abstract void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e);

        public abstract void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e);

        public abstract void SetCursor(DrawingCanvas drawingCanvas);
    }
}
