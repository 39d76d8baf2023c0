/*
 * Empty base class that each format's exporter options extend.
 */
namespace SOLVARIO.Outputs.Local
{
    public class ExporterOptions
    {
        public ExporterOptions()
        {
        }
    }
}
