/*
 * Abstract base type for export engines; it declares no members.
 */
namespace SOLVARIO.Outputs.Engines
{
    public abstract class ExportEngine
    {
		protected ExportEngine()
		{
		}
	}
}
