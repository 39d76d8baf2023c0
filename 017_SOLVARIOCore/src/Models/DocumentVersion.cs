namespace SOLVARIO.Core.Models
{
    public enum DocumentVersion
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 is neither version.
        /// </summary>
        Version1 = 1,
        Version2 = 2
    }
}
