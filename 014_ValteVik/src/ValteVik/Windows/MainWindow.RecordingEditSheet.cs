/*
 * Holds per-caption state for the caption editing sheet. One object tests caption entries against
 * an optional selected index, and the other starts a move drag through the owning window when a
 * caption is pressed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{

    private sealed class CaptionSelection
    {
        public int? selected;
        public MainWindow owner;

        /// <summary>
        /// When no caption is selected, the null index matches no entry.
        /// </summary>
        internal bool IsSelected(RecordingCaptionEntry entry) => entry.Index == selected;
    }

    private sealed class CaptionDragStart
    {
        public RecordingCaptionEntry entry;
        public CaptionSelection selection;

        internal void Caption_PointerPressed(object sender, PointerRoutedEventArgs args)
        {
            selection.owner.BeginVideoCaptionDrag(entry, CaptionGesture.Move, args, null);
        }
    }
}
