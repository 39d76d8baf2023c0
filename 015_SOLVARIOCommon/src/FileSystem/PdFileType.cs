/*
 * Document file kinds, numbered like DocumentFileV3Type member for member.
 */
namespace SOLVARIO.Common.FileSystem
{
    public enum PdFileType
    {
        Unknown = 0,

        Article = 1,

        Manual = 2,

        Workspace = 3,

        AppData = 4,

        ManualPackage = 5
    }
}
