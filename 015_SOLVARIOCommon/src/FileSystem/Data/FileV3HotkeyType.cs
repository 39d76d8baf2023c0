namespace SOLVARIO.Common.FileSystem.Data
{
    /// <summary>
    ///     Дефолтная хоткей, которая может быть переназначена в настройках.
    /// </summary>
    public enum FileV3HotkeyType
    {
        /// <summary>
        /// Keep these values in step with PdHotkeyType, which has the same members and numbers.
        /// </summary>
        RecordingStartStop = 0,

        CaptureActiveMonitor = 1,

        CaptureActiveWindow = 2,

        CaptureRegion = 3,

        SwitchRegionMode = 4,

        AddNewLink = 5,
    }
}
