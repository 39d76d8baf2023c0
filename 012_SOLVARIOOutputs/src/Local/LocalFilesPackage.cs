/*
 * Empty base for the result that a local output job returns.
 */
namespace SOLVARIO.Outputs.Local
{
    public class LocalFilesPackage
    {
        public LocalFilesPackage()
        {

        }
    }
}
