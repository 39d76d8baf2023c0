/*
 * File format versions; LatestVersion is an alias of Version2, so both equal 1.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
    public enum DocumentFile2Version
    {
        Version1 = 0,

        Version2 = 1,

        LatestVersion = Version2
    }
}
