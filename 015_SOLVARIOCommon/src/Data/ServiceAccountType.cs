/*
 * Kinds of external service account, with None as the zero default.
 */
namespace SOLVARIO.Common.Data
{
    public enum ServiceAccountType
    {
        None = 0,

        ImageSharing = 1,

        PackageSharing = 2,

        Publish = 3
    }
}
