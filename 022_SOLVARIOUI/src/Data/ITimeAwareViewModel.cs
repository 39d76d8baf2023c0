/*
 * Contract for view models that can refresh their time-dependent values.
 */
namespace SOLVARIO.UI.Data
{
    public interface ITimeAwareViewModel
    {
        void RefreshTime();
    }
}
