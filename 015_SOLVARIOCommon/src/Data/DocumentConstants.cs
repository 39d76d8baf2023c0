/*
 * Holds the media directory name as a shared static field that can be reassigned.
 */
namespace SOLVARIO.Common.Data
{
    public static class DocumentConstants
    {
        public static string MediaDirectoryName = "media";
    }
}
