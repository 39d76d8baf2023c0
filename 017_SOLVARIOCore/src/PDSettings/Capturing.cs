/*
 * Settings section for capture behaviour, whose constructor supplies the defaults of a new
 * instance.
 */
using System;
using System.Windows.Input;
using SOLVARIO.Common;

namespace SOLVARIO.Core.PDSettings
{
    public static partial class AppSettings
    {
        [Serializable]
        public class Capturing : ISettings
        {
            public Capturing()
            {
                // When checked, ActiveWindowSize is added to both region dimensions by the mouse
                // overlay, so the defaults give an 810 by 210 region.
                ActiveWindowSize = new OptionEntry<int>(
                    true, 10);
                BlurExtendedEdges = true;
                RegionAroundCursorHeight = 200;
                RegionAroundCursorWidth = 800;
                BindRegionToForegroundWindow = true;
                CaptureMouseWithKey = new OptionEntry<CaptureMouseModifierType, Key>(
                    true, CaptureMouseModifierType.CaptureAlways, Key.LeftCtrl);
                // Capture on mouse-up starts switched off, with a zero timeout.
                CaptureOnMouseUpAfterTimeout = new OptionEntry<int>(
                    false, 0);     
                HighlightCursor = true;            
            }

            public OptionEntry<int> ActiveWindowSize { get; set; }

            public bool BlurExtendedEdges { get; set; }

            /// <summary>
            /// OpenEditorAfterScreenshot and the two click delays are not set in the constructor,
            /// so they start as false and 0.
            /// </summary>
            public bool OpenEditorAfterScreenshot { get; set; }

            public OptionEntry<int> CaptureOnMouseUpAfterTimeout { get; set; }

            public OptionEntry<CaptureMouseModifierType, Key> CaptureMouseWithKey { get; set; }

            public int LeftClickCaptureDelay { get; set; }

            public int RightClickCaptureDelay { get; set; }

            public int RegionAroundCursorHeight { get; set; }

            public int RegionAroundCursorWidth { get; set; }

            public bool BindRegionToForegroundWindow { get; set; }

            public bool HighlightCursor { get; set; }
        }
    }
}
