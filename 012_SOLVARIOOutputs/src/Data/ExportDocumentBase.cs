/*
 * Empty common base type for exported articles and manuals.
 */
namespace SOLVARIO.Outputs.Data
{
	public class ExportDocumentBase
	{
		public ExportDocumentBase()
		{
		}
	}
}
