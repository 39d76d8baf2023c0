/*
 * Holds the data carried by one list drag: the pressed container and its data item, the
 * container's size at the moment the context is built, and the content presenters and data items
 * of all selected items. The behavior passes it as the DoDragDrop payload and reads it back by
 * type in its drag handlers.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace SOLVARIO.UI
{
    public class PDListBoxDragDropContext
    {
        public PDListBoxDragDropContext(FrameworkElement clickedElement, object clickedData,
                                        FrameworkElement[] elements, object[] data)
        {
            ClickedElement = clickedElement;
            // Size is read once here, so later layout changes to the container do not change the
            // gap height the behavior opens.
            ClickedElementSize = new Size(clickedElement.ActualWidth, clickedElement.ActualHeight);
            ClickedData = clickedData;
            Elements = elements;
            Data = data;
        }

        public FrameworkElement ClickedElement { get; protected set; }

        public Size ClickedElementSize { get; protected set; }

        public object ClickedData { get; protected set; }

        public FrameworkElement[] Elements { get; protected set; }

        public object[] Data { get; protected set; }

        /// <summary>
        /// Flag controlling when dragged item is negotiated with the last Entered ListBox.
        /// </summary>
        public bool HasEntered { get; set; }
    }
}
