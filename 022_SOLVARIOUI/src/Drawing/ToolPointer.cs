/*
 * Pointer tool. A press first looks for a grabbed handle on a selected drawing to start a resize.
 * If none is found, it looks for a drawing body to start a move, and otherwise it starts a
 * rubber-band group selection. While captured, moves apply the chosen action; with the left button
 * up they only update the hover cursor. Release normalizes a resized drawing, publishes the total
 * move offset, or selects every drawing that meets the band. _selectMode carries the chosen action
 * from press to release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SOLVARIO.Common;
using SOLVARIO.Controls;
using SOLVARIO.UI.Data;

namespace SOLVARIO.UI.Drawing
{
    internal class ToolPointer : Tool
    {
        /// <summary>
        /// Position at the previous move. Each move applies only the change since this point, so
        /// the small steps add up to the full drag.
        /// </summary>
        private Point _lastPoint = new Point(0d, 0d);

        // Граничная точка выделения или начальная точка для перемещения
        private Point _startMovePoint = new Point(0d, 0d);

        private SelectionMode _selectMode;
        /// <summary>
        /// Drawing and handle number grabbed for resizing. The handle is the positive value
        /// returned by MakeHitTest.
        /// </summary>
        private UIMediaDrawing _resizedObject;
        private int _resizedObjectHandle;

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            UIMediaDrawing drawing;
            UIMediaDrawing hitDrawing = null;
            Point pt = e.GetPosition(drawingCanvas);

            _selectMode = SelectionMode.None;

            // --- Модификация размеров выделенных графических примитивов по захвату манипулятором.
            for (int i = drawingCanvas.Drawings.Count - 1; i >= 0; i--)
            {
                // Определим графический примитив по индексу
                drawing = drawingCanvas[i];

                // Изменяем только выделенные графические примитивы
                if (!drawing.IsSelected)
                {
                    continue;
                }

                // A positive result is a handle and 0 is the body. Values below 0 match neither
                // branch.
                int hit = drawing.MakeHitTest(pt);
                if (hit > 0)
                {
                    _selectMode = SelectionMode.Size;
                    _resizedObject = drawing;
                    _resizedObjectHandle = hit;

                    // During a resize only the grabbed drawing stays selected.
                    HelperFunctions.UnselectAll(drawingCanvas);
                    drawing.IsSelected = true;
                    break;
                }
            }

            if (_selectMode == SelectionMode.None)
            {
                // Scans from the end of Drawings, so the drawing added last wins when several
                // overlap.
                for (int i = drawingCanvas.Drawings.Count - 1; i >= 0; i--)
                {
                    drawing = drawingCanvas[i];
                    if (drawing.MakeHitTest(pt) == 0)
                    {
                        hitDrawing = drawing;
                        break;
                    }
                }

                if (hitDrawing != null)
                {
                    _selectMode = SelectionMode.Move;

                    // Восстановим выделение, если не было нажатой клавиши Ctrl и графический примитив был не выбран
                    if (Keyboard.Modifiers != ModifierKeys.Control && !hitDrawing.IsSelected)
                    {
                        // Clicking an already selected drawing keeps the multi-selection, so the
                        // whole group moves. A bare Ctrl press also keeps it.
                        HelperFunctions.UnselectAll(drawingCanvas);
                    }

                    hitDrawing.IsSelected = true;
                    drawingCanvas.Cursor = Cursors.SizeAll;
                    // Fixed origin used at release to compute the total move offset.
                    _startMovePoint = pt;
                }
            }

            if (_selectMode == SelectionMode.None)
            {
                // Восстановим выделение, если не было нажатой клавиши Ctrl
                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    HelperFunctions.UnselectAll(drawingCanvas);
                }

                // --- Групповое выделение графических примитивов.
                var item = new UIMediaDrawingSelectionRectangle(new Rect(pt.X, pt.Y, 1.0, 1.0));
                // The band must stay the last internal graphic, because OnMouseMove and OnMouseUp
                // read it from that position.
                drawingCanvas.InternalGraphics.Add(item);
                _selectMode = SelectionMode.GroupSelection;
            }

            _lastPoint = pt;
            drawingCanvas.CaptureMouse();

            // Published on every press, even when the selection did not change.
            _messenger.PublishInContext(new DrawingsMsg.OnDrawingsSelectionChangedMessage(drawingCanvas.ScopeId));
        }

        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
                return;
            }

            Point pt = e.GetPosition(drawingCanvas);

            // Установка курсора графического примитива, над которым мы находимся
            if (e.LeftButton == MouseButtonState.Released && drawingCanvas.Drawings != null)
            {
                Cursor cursor = null;

                // Hover scan from index 0 over all drawings, selected or not. The first drawing
                // with a handle under the pointer supplies the cursor.
                for (int i = 0; i < drawingCanvas.Drawings.Count; i++)
                {
                    int hit = drawingCanvas[i].MakeHitTest(pt);
                    if (hit > 0)
                    {
                        cursor = drawingCanvas[i].GetHandleCursor(hit);
                        break;
                    }
                }

                if (cursor == null)
                {
                    cursor = HelperFunctions.DefaultCursor;
                }

                drawingCanvas.Cursor = cursor;
                return;
            }

            // Without capture, meaning no press on this canvas, drag handling is skipped.
            if (!drawingCanvas.IsMouseCaptured)
            {
                return;
            }

            // Example: last point (100,50) and current point (104,47) give an offset of (4,-3),
            // applied to each selected drawing.
            double offsetX = pt.X - _lastPoint.X;
            double offsetY = pt.Y - _lastPoint.Y;
            _lastPoint = pt;

            // --- Изменение размера графического примитива.
            if (_selectMode == SelectionMode.Size && _resizedObject != null)
            {
                _resizedObject.MoveHandleTo(pt, _resizedObjectHandle);
            }

            // --- Перемещение графических примитивов.
            if (_selectMode == SelectionMode.Move)
            {
                // Every selected drawing moves, not only the one clicked.
                foreach (UIMediaDrawing s in drawingCanvas.Selection)
                {
                    s.Move(offsetX, offsetY);
                }
            }

            // --- Групповое выделение графических примитивов.
            if (_selectMode == SelectionMode.GroupSelection)
            {
                var rc =
                    (UIMediaDrawing)
                    drawingCanvas.InternalGraphics[drawingCanvas.InternalGraphics.Count - 1];
                // Drags handle 5 of the band to the pointer.
                rc.MoveHandleTo(pt, 5);
            }
        }

        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            if (!drawingCanvas.IsMouseCaptured)
            {
                // Восстановим курсор мышки
                drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
                _selectMode = SelectionMode.None;
                return;
            }

            if (_resizedObject != null)
            {
                // Normalize is applied once at the end of the resize, not on each move.
                _resizedObject.Normalize();
                _resizedObject = null;
            }

            if (_selectMode == SelectionMode.Move)
            {
                Point pt = e.GetPosition(drawingCanvas);

                // Вычисляем сдвиг графических примитивов
                double offsetX = pt.X - _startMovePoint.X;
                double offsetY = pt.Y - _startMovePoint.Y;

                _messenger.PublishInContext(new DrawingsMsg.OnDrawingsMovedMessage(ScopeId,
                                                                                 drawingCanvas.Selection.Select(
                                                                                     s => s.Id).ToArray(),
                                                                                 _startMovePoint, offsetX, offsetY));
            }

            // --- Групповое выделение графических примитивов.
            if (_selectMode == SelectionMode.GroupSelection)
            {
                var selectionRectangle =
                    drawingCanvas.InternalGraphics[drawingCanvas.InternalGraphics.Count - 1] as
                    UIMediaDrawingSelectionRectangle;
                // If the last internal graphic is not a selection rectangle, no group selection
                // happens.
                if (selectionRectangle != null)
                {
                    selectionRectangle.Normalize();
                    Rect rect = selectionRectangle.Rectangle;
                    drawingCanvas.InternalGraphics.Remove(selectionRectangle);

                    // Drawings that meet the band are added to the current selection. After a bare
                    // Ctrl press that selection still holds the earlier items.
                    IEnumerable<UIMediaDrawing> results =
                        from drawing in drawingCanvas.Drawings
                        where drawing.IntersectsWith(rect)
                        select drawing;

                    foreach (UIMediaDrawing item in results)
                    {
                        item.IsSelected = true;
                    }
                }
            }

            drawingCanvas.ReleaseMouseCapture();

            // Восстановим курсор мышки
            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
            _selectMode = SelectionMode.None;

            _messenger.PublishInContext(new DrawingsMsg.OnDrawingsSelectionChangedMessage(drawingCanvas.ScopeId));
        }

        public override void SetCursor(DrawingCanvas drawingCanvas)
        {
            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
        }

        /// <summary>
        /// Action chosen in OnMouseDown, read by OnMouseMove and OnMouseUp, and reset to None on
        /// release.
        /// </summary>
        private enum SelectionMode
        {
            None,

            /// <summary>
            /// Перемещение
            /// </summary>
            Move,

            /// <summary>
            /// Изменение размера
            /// </summary>
            Size,

            /// <summary>
            /// Групповое выделение графических примитивов
            /// </summary>
            GroupSelection
        }
    }
}
