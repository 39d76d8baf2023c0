/*
 * Export engine type with only an empty constructor and no behavior.
 */
namespace SOLVARIO.Outputs.Engines
{
    public class XslExportEngine : ExportEngine
    {
        public XslExportEngine()
        {
        }
    }
}
