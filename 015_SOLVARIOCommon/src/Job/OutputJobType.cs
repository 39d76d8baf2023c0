namespace SOLVARIO.Common.Job
{
    /// <summary>
    /// Тип итогового документа.
    /// </summary>
    /// <remarks>Документ может быть локальным или удаленным.</remarks>
    public enum OutputJobType
    {
        /// <summary>
        /// Default when the output type is not set.
        /// </summary>
        None = 0,

        /// <summary>
        /// Локальный документ.
        /// </summary>
        Local = 1,

        /// <summary>
        /// Удаленный документ.
        /// </summary>
        Remote = 2
    }
}
