namespace SOLVARIO.Controls
{
    /// <summary>
    /// Selection helpers for the drawing canvas of SOLVARIO.UI.Drawing.
    /// </summary>
    static partial class HelperFunctions
    {
        /// <summary>
        /// Sets the flag on every drawing of the canvas; an empty canvas is left as it is.
        /// </summary>
        public static void SelectAll(SOLVARIO.UI.Drawing.DrawingCanvas drawingCanvas)
        {
            foreach (var g in drawingCanvas.Drawings)
                g.IsSelected = true;
        }

        /// <summary>
        /// Clears the flag on every drawing; the drawings themselves are kept.
        /// </summary>
        public static void UnselectAll(SOLVARIO.UI.Drawing.DrawingCanvas drawingCanvas)
        {
            foreach (var g in drawingCanvas.Drawings)
                g.IsSelected = false;
        }
    }
}
