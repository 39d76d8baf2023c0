/*
 * Holds every screen-capture setting as one mutable object: the capture types for recording and
 * standalone use, edge offset and blur, mouse-triggered capture and click delays, the capture
 * region and how it moves, cursor highlighting, and metadata options. The constructor only copies
 * its arguments into properties and checks nothing, so null OptionEntry arguments stay null.
 */
using System;
using SOLVARIO.Common.FileSystem;
using System.Windows.Input;

namespace SOLVARIO.Common.Data
{
    public class CapturingParameters
    {
        /// <summary>
        /// Arguments are positional and their order differs from the property order below:
        /// smartCapturing comes between captureMetadata and the two metadata flags. So a call
        /// ending (…, entry, false, true, true) sets SmartCapturing to false and both metadata
        /// flags to true.
        /// </summary>
        public CapturingParameters(
            CaptureType recordingCaptureType, CaptureType standaloneCaptureType,
            OptionEntry<int> edgeOffset, bool blurEdge,
            OptionEntry<TimeSpan> captureOnMouseUpAfterTimeout, OptionEntry<CaptureMouseModifierType, Key> captureMouseWithKey,
            TimeSpan leftClickCaptureDelay, TimeSpan rightClickCaptureDelay,
            MediaSize regionAroundCursor, MediaRect regionBounds, bool regionFollow, bool bindRegionToForegroundWindow,
            bool highlightCursor, HighlightCursorStyle highlightCursorStyle,
            OptionEntry<String> captureMetadata, bool smartCapturing, bool metadataIncludeWindowName, bool metadataOnlyInDescription)
        {
            RecordingCaptureType = recordingCaptureType;
            StandaloneCaptureType = standaloneCaptureType;
            EdgeOffset = edgeOffset;
            BlurEdge = blurEdge;
            CaptureOnMouseUpAfterTimeout = captureOnMouseUpAfterTimeout;
            CaptureMouseWithKey = captureMouseWithKey;
            LeftClickCaptureDelay = leftClickCaptureDelay;
            RightClickCaptureDelay = rightClickCaptureDelay;
            RegionAroundCursor = regionAroundCursor;
            RegionBounds = regionBounds;
            RegionFollow = regionFollow;
            BindRegionToForegroundWindow = bindRegionToForegroundWindow;
            HighlightCursor = highlightCursor;
            HighlightCursorStyle = highlightCursorStyle;
            CaptureMetadata = captureMetadata;
            SmartCapturing = smartCapturing;
            MetadataIncludeWindowName = metadataIncludeWindowName;
            MetadataOnlyInDescription = metadataOnlyInDescription;
        }

        public CaptureType RecordingCaptureType { get; set; }

        public CaptureType StandaloneCaptureType { get; set; }

        /// <summary>
        /// The three OptionEntry properties with protected setters cannot be replaced from outside,
        /// so callers change them in place through IsChecked, Value or Set. CaptureMetadata has a
        /// public setter and can be swapped for a new entry.
        /// </summary>
        public OptionEntry<int> EdgeOffset { get; protected set; }

        public bool BlurEdge { get; set; }

        public OptionEntry<TimeSpan> CaptureOnMouseUpAfterTimeout { get; protected set; }

        public OptionEntry<CaptureMouseModifierType, Key> CaptureMouseWithKey { get; protected set; }

        public TimeSpan LeftClickCaptureDelay { get; set; }

        public TimeSpan RightClickCaptureDelay { get; set; }

        public MediaSize RegionAroundCursor { get; set; }

        public MediaRect RegionBounds { get; set; }

        public bool RegionFollow { get; set; }

        public bool BindRegionToForegroundWindow { get; set; }

        public bool HighlightCursor { get; set; }

        public HighlightCursorStyle HighlightCursorStyle { get; set; }

        public OptionEntry<String> CaptureMetadata { get; set; }       

        public bool MetadataIncludeWindowName { get; set; }

        public bool MetadataOnlyInDescription { get; set; }

        public bool SmartCapturing { get; set; }
    }
}
