/*
 * Declares a mutable holder for the document setup choices: one detail level plus one integer
 * index per option. Options include audio, notes, tables, steps, text, numbering, summary,
 * punctuation, paragraphs, headings and language.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Windows.Storage.Pickers;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using System.Net.Http;
using System.Numerics;
using System.Text.Json;
using Windows.ApplicationModel.DataTransfer;
using Windows.Media.Capture;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Every property has a public setter, so the values can be changed one at a time while the
    /// choices are being made. The integer properties start at 0 and the detail level starts at its
    /// enum default.
    /// </summary>
    private sealed class DocumentSetupDialogState
    {
        public DocumentDetailLevel DetailLevel { get; set; }
        public int AudioIndex { get; set; }
        public int NoteIndex { get; set; }
        public int TableIndex { get; set; }
        public int StepIndex { get; set; }
        public int TextIndex { get; set; }
        public int NumberingIndex { get; set; }
        public int SummaryIndex { get; set; }
        public int PunctuationIndex { get; set; }
        public int ParagraphIndex { get; set; }
        public int HeadingIndex { get; set; }
        public int LanguageIndex { get; set; }
    }
}
