using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SOLVARIO.Common;

namespace SOLVARIO.Capturing
{
    /// <summary>
    /// A captured image (in memory or saved to FileName) with its screen rectangle and the user
    /// actions (click and element under the cursor) that led to it.
    /// </summary>
    public class Screenshot
    {
        public Screenshot(Rect rect, ImageSource imageSource, ImageFormat imageFormat, IEnumerable<ScreenshotAction> actions = null)
        {
            Rect = rect;
            ImageSource = imageSource;
            ImageFormat = imageFormat;
            Actions = new List<ScreenshotAction>(actions ?? new ScreenshotAction[0]);
        }

        public Screenshot(Rect rect, string fileName, ImageFormat imageFormat, IEnumerable<ScreenshotAction> actions = null)
            : this(rect, (ImageSource)null, imageFormat, actions)
        {
            FileName = fileName;
        }

        public Rect Rect { get; protected set; }
        public ImageSource ImageSource { get; protected set; }
        public string FileName { get; protected set; }
        public ImageFormat ImageFormat { get; protected set; }
        public List<ScreenshotAction> Actions { get; protected set; }
        public bool PartOfSmartCapturing { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A click (cursor and button) and the UI element it hit.</summary>
    public class ScreenshotAction
    {
        public ScreenshotAction(CursorInfo cursorInfo, Dom.WinDomElement target)
        {
            CursorInfo = cursorInfo;
            Target = target;
        }

        public CursorInfo CursorInfo { get; protected set; }
        public Dom.WinDomElement Target { get; protected set; }
    }

    public class ScreenshotConfig
    {
        public bool CaptureCursor { get; set; }
        /// <summary>Pixels added around a captured window.</summary>
        public int EdgeOffset { get; set; }
        public bool BlurEdge { get; set; }
        public bool AutoHideTaskbar { get; set; }
        /// <summary>Clips the captured rectangle to the screens.</summary>
        public bool RemoveOutsideScreenArea { get; set; }
    }

    public class RecordingConfig
    {
        public RecordingConfig(ScreenshotConfig screenshotConfig)
        {
            ScreenshotConfig = screenshotConfig;
        }

        public ScreenshotConfig ScreenshotConfig { get; protected set; }
        public bool BindRegionToForegroundWindow { get; set; }
        public Tuple<CaptureMouseModifierType, Key> CaptureMouseWithKey { get; set; }
        public TimeSpan CaptureOnMouseUpAfterTimeout { get; set; }
        public TimeSpan LeftClickCaptureDelay { get; set; }
        public TimeSpan RightClickCaptureDelay { get; set; }
        public Rect RegionBounds { get; set; }
        public SurfacePositionType PositionType { get; set; }
    }

    public class ScreenshotEventArgs : EventArgs
    {
        public ScreenshotEventArgs(CaptureType captureType, Screenshot screenshot)
        {
            CaptureType = captureType;
            Screeshot = screenshot;
        }

        public CaptureType CaptureType { get; protected set; }
        /// <summary>Null when the capture failed.</summary>
        public Screenshot Screeshot { get; protected set; }
    }

    /// <summary>Settings of a capture surface (region frame or selection overlay).</summary>
    public class SurfaceConfig
    {
        public bool BindRegionToWindow { get; set; }
        public bool IncludeControls { get; set; }
        public SurfacePositionType PositionType { get; set; }
        public Rect RegionBounds { get; set; }
    }
}
