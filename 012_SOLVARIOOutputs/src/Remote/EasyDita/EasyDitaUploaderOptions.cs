/*
 * Mutable options holding a flag and a filter string named for asset replacement; the constructor
 * leaves them at false and null.
 */
namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class EasyDitaUploaderOptions
    {
        public EasyDitaUploaderOptions()
        {
            
        }

        public bool ReplaceAssets { get; set; }

        public string ReplaceAssetsFilter { get; set; }
    }
}
