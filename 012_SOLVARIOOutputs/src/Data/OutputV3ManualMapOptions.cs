/*
 * Options with one flag, Split, which defaults to false.
 */
namespace SOLVARIO.Outputs.Data
{
    public class OutputV3ManualMapOptions
    {
        public bool Split { get; set; }
    }
}
