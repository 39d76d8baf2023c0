/*
 * Settings section holding the default global shortcuts, each one a Hotkey built from an operation
 * name constant, a key and three flags.
 */
using System;
using System.Windows.Input;
using SOLVARIO.Core.Input;
using SOLVARIO.Common;

namespace SOLVARIO.Core.PDSettings
{
    public static partial class AppSettings
    {
        [Serializable]
        public class Hotkeys : ISettings
        {
            /// <summary>
            /// These names identify the operation each Hotkey is built for.
            /// </summary>
            public const string OPERATION_START_RECORDING = "StartRecording";
            public const string OPERATION_STOP_RECORDING = "StopRecording";
            public const string OPERATION_REGION = "CaptureRegion";
            public const string OPERATION_WINDOW = "CaptureWindow";
            public const string OPERATION_SCREEN = "CaptureScreen";

            public Hotkeys()
            {
                RecordingOnHotkeyType = MouseProcessorTypes.MouseAndRegion;

                StartStopSession = new Hotkey(OPERATION_START_RECORDING, Key.S, true, true, false);
                // The three capture shortcuts share Key.Snapshot and differ only in their flag
                // arguments, so those flags alone keep them apart.
                CaptureRegion = new Hotkey(OPERATION_REGION, Key.Snapshot, false, false, false);
                CaptureActiveWindow = new Hotkey(OPERATION_WINDOW, Key.Snapshot, false, true, false);
                CaptureActiveScreen = new Hotkey(OPERATION_SCREEN, Key.Snapshot, true, false, false);
            }
            public Hotkey StartStopSession { get; set; }

            public Hotkey CaptureRegion { get; set; }

            public Hotkey CaptureActiveWindow { get; set; }

            public Hotkey CaptureActiveScreen { get; set; }

            public MouseProcessorTypes RecordingOnHotkeyType { get; set; }
        }
    }
}
