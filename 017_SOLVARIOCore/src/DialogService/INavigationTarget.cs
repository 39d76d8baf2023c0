/*
 * Callbacks a page receives as navigation leaves it or reaches it, both before and after the move,
 * and when closing.
 */
using Se7enRedLines.UI.MVVM;

namespace SOLVARIO.Core.DialogService
{
    public interface INavigationTarget
    {
        #region Public Methods and Operators

        void OnNavigatingFrom(NavigationContext context);

        void OnNavigatingTo(NavigationContext context);

        void OnNavigatedFrom(NavigationContext context);

        void OnNavigatedTo(NavigationContext context);

        void OnClosing(NavigationContext context);

        #endregion
    }
}
