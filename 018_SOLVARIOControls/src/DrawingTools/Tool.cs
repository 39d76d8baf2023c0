/*
 * Abstract base of the canvas drawing tools: the canvas sends mouse down, move and up to the
 * active tool, and each tool sets the canvas cursor. Outside design mode, the constructor fetches
 * the messenger and the undo manager from the IoC container.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Bobasoft;
using Bobasoft.Presentation;
using SOLVARIO.Core.Messaging;
using static SOLVARIO.Core.Messages.Drawings;
using SOLVARIO.Core.UndoManager;

namespace SOLVARIO.Controls.DrawingTools
{
    public abstract class Tool
    {
        protected IMessenger _messenger;
        protected IUndoManager _undoManager;

        public abstract void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e);

        public abstract void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e);

        public abstract void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e);

        public abstract void SetCursor(DrawingCanvas drawingCanvas);
        protected Tool()
        {

            if (!ClientEnvironment.IsInDesignMode)
            {
                // Resolution errors are swallowed, so either field can remain null. In design mode
                // both fields stay null.
                try
                {
                    _messenger = IoC.Resolve<IMessenger>();
                    _undoManager = IoC.Resolve<IUndoManager>();
                }
                catch (Exception)
                {
                    //Nothing
                }
            }

        }
    }
}
