namespace SOLVARIO.Common.FileSystem.Data
{
    /// <summary>
    ///     Тип захваченного предмета.
    /// </summary>
    /// <remarks>
    ///     Нумерация аналогична нумерации из конфигуратора.
    /// </remarks>
    public enum FileV3CaptureType
    {
        /// <summary>
        ///     Весь экран.
        /// </summary>
        Fullscreen = 0,

        /// <summary>
        ///     Монитор.
        /// </summary>
        Monitor = 1,

        /// <summary>
        ///     Активный монитор.
        /// </summary>
        ActiveMonitor = 2,

        /// <summary>
        ///     Окно.
        /// </summary>
        Window = 3,

        /// <summary>
        ///     Активное окно.
        /// </summary>
        ActiveWindow = 4,

        /// <summary>
        ///     Регион.
        /// </summary>
        Region = 5
    }
}
