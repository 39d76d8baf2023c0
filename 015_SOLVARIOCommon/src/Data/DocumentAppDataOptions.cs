/*
 * Groups the application options into general, capturing, hotkey, editor and UI parts, and
 * supplies a ready-made Default set. The constructor stores each part as given, and the parts
 * can't be replaced from outside, only changed in place.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Se7enRedLines.UI;

namespace SOLVARIO.Common.Data
{
    public class DocumentAppDataOptions
    {
        public DocumentAppDataOptions(DocumentAppDataOptionsGeneral general,  CapturingParameters capturing, 
            HotkeyParameters hotkeys, EditorParameters editor, UIParameters ui)
        {
            General = general;
            Capturing = capturing;
            Hotkeys = hotkeys;
            Editor = editor;
            UI = ui;
        }

        public DocumentAppDataOptionsGeneral General { get; protected set; }

        public CapturingParameters Capturing { get; protected set; }

        public HotkeyParameters Hotkeys { get; protected set; }
        
        public EditorParameters Editor { get; protected set; }
        
        public UIParameters UI { get; protected set; }

        /// <summary>
        /// Default is one shared static instance built once, and its parts are mutable, so
        /// changing, say, Default.Capturing.BlurEdge is seen by every later reader. Read
        /// positionally, it captures the active window when recording and a region when standalone,
        /// and enables edge offset 0. It turns the mouse-up timeout off and enables modifier
        /// capture with LeftCtrl. It zeroes both click delays, uses an 800x800 cursor region and
        /// bounds (100, 100, 800, 800), and binds the region to the foreground window without
        /// following. It enables metadata "en", defines six hotkeys, sets font sizes 20 and 18,
        /// notes height 200 and shown, and outline width 150.
        /// </summary>
        public static DocumentAppDataOptions Default = new DocumentAppDataOptions(
            new DocumentAppDataOptionsGeneral(true), 
            new CapturingParameters(CaptureType.ActiveWindow, CaptureType.Region,
                new OptionEntry<Int32>(true, 0), false,
                new OptionEntry<TimeSpan>(false, TimeSpan.Zero),
                new OptionEntry<CaptureMouseModifierType, Key>(true, CaptureMouseModifierType.CaptureAlways, Key.LeftCtrl),
                TimeSpan.Zero, TimeSpan.Zero,
                new MediaSize(800, 800), new MediaRect(100, 100, 800, 800),
                false, true,
                true, HighlightCursorStyle.RedBorder,
                new OptionEntry<String>(true, "en"), false, true, true),
            new HotkeyParameters(new Dictionary<PdHotkeyType, HotkeyInfo>
            {
                { PdHotkeyType.RecordingStartStop, new HotkeyInfo("Start/end session", new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Alt)) },
                { PdHotkeyType.CaptureActiveMonitor, new HotkeyInfo("Capture active screen", new KeyGesture(Key.Snapshot, ModifierKeys.Control)) },
                { PdHotkeyType.CaptureActiveWindow, new HotkeyInfo("Capture active window", new KeyGesture(Key.Snapshot, ModifierKeys.Alt)) },
                { PdHotkeyType.CaptureRegion, new HotkeyInfo("Capture region", new KeyGesture(Key.Snapshot)) },
                { PdHotkeyType.SwitchRegionMode, new HotkeyInfo("Change region capturing mode (bind region to screen or cursor)", new KeyGesture(Key.F2, ModifierKeys.Control)) },
                { PdHotkeyType.AddNewLink, new HotkeyInfo("Add new link", new KeyGesture(Key.K, ModifierKeys.Control)) },
            }),
            new EditorParameters(20, 18, new SingleParameters()),
            new UIParameters(
                new UIWindowParameters(new MediaPoint(100, 100), new MediaSize(1000, 600), WindowState.Normal),
                new UIWindowParameters(new MediaPoint(150, 150), new MediaSize(1000, 600), WindowState.Normal),
                new UIWindowParameters(new MediaPoint(125, 125), MediaSize.Empty, WindowState.Normal),
                200, true, 150));
    }
}
