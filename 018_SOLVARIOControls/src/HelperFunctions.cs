/*
 * Static helpers for drawing-canvas code: the arrow cursor used as the default, bulk select and
 * unselect over a canvas's Drawings, and debug-only trace dumps.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace SOLVARIO.Controls
{
    static partial class HelperFunctions
    {
        static public Cursor DefaultCursor
        {
            get { return Cursors.Arrow; }
        }

        public static void SelectAll(DrawingCanvas drawingCanvas)
        {
            // The foreach casts each item in Drawings to GraphicsBase, so an item of any other
            // type throws InvalidCastException.
            foreach (GraphicsBase g in drawingCanvas.Drawings)
                g.IsSelected = true;
        }

        public static void UnselectAll(DrawingCanvas drawingCanvas)
        {
            foreach (GraphicsBase g in drawingCanvas.Drawings)
                g.IsSelected = false;
        }

        /// <summary>
        /// Conditional on DEBUG: calls are dropped from builds without that symbol, and their
        /// arguments are not evaluated there.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Dump(VisualCollection graphicsList, string header)
        {
            Trace.WriteLine(String.Empty);
            Trace.WriteLine(header);
            Trace.WriteLine(String.Empty);

            foreach (var item in graphicsList)
            {
                // The cast throws InvalidCastException for any item in the collection that is not
                // a GraphicsBase.
                var g = (GraphicsBase)item;
            }
        }

        [Conditional("DEBUG")]
        public static void Dump(VisualCollection graphicsList)
        {
        }
    }
}
