/*
 * Holds the screen-capture settings for binding in the options UI. Plain flags and delays raise
 * PropertyChanged through Set. The four OptionEntryViewModel properties pair an on/off flag with a
 * value and have internal setters, so only code in this assembly, such as
 * UIOptionsMapper.ToViewModel, fills them. UIOptionsMapper.ReMap reads all of them back, so they
 * must be non-null before that call.
 */
using GalaSoft.MvvmLight;
using SOLVARIO.Common;
using System;
using System.Windows.Input;

namespace SOLVARIO.UI.Data
{
    public class CapturingParametersViewModel : ObservableObject
    {
        #region Private

        private bool _blurEdge;
        private TimeSpan _leftClickCaptureDelay;
        private TimeSpan _rightClickCaptureDelay;
        private bool _highlightCursor;
        private HighlightCursorStyle _highlightCursorStyle;
        private bool _metadataIncludeWindowName;
        private bool _metadataOnlyInDescription;
        private bool _smartCapturing;

        #endregion

        #region Public Properties

        /// <summary>
        /// Auto-property without notification: replacing the entry does not tell bindings, but
        /// edits to its IsChecked or Value notify from the entry itself. The other
        /// OptionEntryViewModel properties below behave the same way.
        /// </summary>
        public OptionEntryViewModel<int> EdgeOffset { get; internal set; }

        public bool BlurEdge
        {
            get { return _blurEdge; }
            set { Set("BlurEdge", ref _blurEdge, value); }
        }

        public OptionEntryViewModel<TimeSpan> CaptureOnMouseUpAfterTimeout { get; internal set; }

        /// <summary>
        /// Two-value entry: Value1 holds the modifier type and Value2 the key, both copied to and
        /// from CaptureMouseWithKey by the mapper.
        /// </summary>
        public OptionEntryViewModel<CaptureMouseModifierType, Key> CaptureMouseWithKey { get; internal set; }

        public TimeSpan LeftClickCaptureDelay
        {
            get { return _leftClickCaptureDelay; }
            set { Set("LeftClickCaptureDelay", ref _leftClickCaptureDelay, value); }
        }

        public TimeSpan RightClickCaptureDelay
        {
            get { return _rightClickCaptureDelay; }
            set { Set("RightClickCaptureDelay", ref _rightClickCaptureDelay, value); }
        }

        public bool HighlightCursor
        {
            get { return _highlightCursor; }
            set { Set("HighlightCursor", ref _highlightCursor, value); }
        }

        public HighlightCursorStyle HighlightCursorStyle
        {
            get { return _highlightCursorStyle; }
            set { Set("HighlightCursorStyle", ref _highlightCursorStyle, value); }
        }

        /// <summary>
        /// A directly constructed instance leaves this entry and the other option entries null; the
        /// mapper's ReMap dereferences all four.
        /// </summary>
        public OptionEntryViewModel<string> CaptureMetadata { get; internal set; }

        public bool MetadataIncludeWindowName
        {
            get { return _metadataIncludeWindowName; }
            set { Set("MetadataIncludeWindowName", ref _metadataIncludeWindowName, value); }
        }

        public bool MetadataOnlyInDescription
        {
            get { return _metadataOnlyInDescription; }
            set { Set("MetadataOnlyInDescription", ref _metadataOnlyInDescription, value); }
        }

        public bool SmartCapturing
        {
            get { return _smartCapturing; }
            set { Set("SmartCapturing", ref _smartCapturing, value); }
        }

        #endregion
    }
}
