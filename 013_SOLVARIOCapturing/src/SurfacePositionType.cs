namespace SOLVARIO.Capturing
{
    /// <summary>
    /// Decides whether a surface stays in place or follows its target.
    /// </summary>
    public enum SurfacePositionType
    {
        /// <summary>
        /// Surface is fixed on the old place
        /// </summary>
        Fixed = 0,

        /// <summary>
        /// Surface will move to the new position of the surface
        /// </summary>
        Follow = 1
    }
}
