/*
 * Separates folder entries from resource entries, fixed at 0 and 1.
 */
namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public enum ContentItemType
    {
Folder = 0,
    Resource = 1,
    }

}
