namespace SOLVARIO.Common.Data
{
    /// <summary>
    ///     Дефолтная хоткей, которая может быть переназначена в настройках.
    /// </summary>
    public enum PdHotkeyType
    {
        /// <summary>
        /// The numeric values identify the hotkey and can be reassigned in settings.
        /// </summary>
        RecordingStartStop = 0,

        CaptureActiveMonitor = 1,

        CaptureActiveWindow = 2,

        CaptureRegion = 3,

        SwitchRegionMode = 4,

        AddNewLink = 5,
    }
}
