/*
 * Settings shared by every output job.
 */
namespace SOLVARIO.Common.Job
{
    public class OutputJobProperties
    {
        #region Properties

        public bool HasWatermark { get; set; }
        #endregion
    }
}
