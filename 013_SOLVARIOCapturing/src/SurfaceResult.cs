namespace SOLVARIO.Capturing
{
    /// <summary>
    /// Result of surface check
    /// </summary>
    public enum SurfaceResult
    {
        /// <summary>
        /// Nothing was selected in surface
        /// </summary>
        None = 0,

        /// <summary>
        /// Close button was clicked in the surface
        /// </summary>
        Close = 1,

        /// <summary>
        /// Region was select in the surface
        /// </summary>
        Region = 2,

        /// <summary>
        /// Fullscreen was clicked in the surface
        /// </summary>
        Fullscreen = 3
    }
}
