/*
 * Empty options type with no members, so an instance carries no settings.
 */
namespace SOLVARIO.Outputs.Data
{
	public class OutputV3ArticleMapOptions
	{
        public OutputV3ArticleMapOptions() { }
    }
}
