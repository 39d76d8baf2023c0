namespace SOLVARIO.Common.Data
{
    /// <summary>
    /// Тип медиа.
    /// </summary>
    public enum MediaType
    {
        /// <summary>
        /// Default value, so an unset field reads as None.
        /// </summary>
        None = 0,

        Image = 1,

        Video = 2,

        Text = 3
    }
}
