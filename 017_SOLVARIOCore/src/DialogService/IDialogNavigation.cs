/*
 * Navigation a dialog offers its pages: back and forward moves, closing and resetting, each given
 * a NavigationContext, plus one shared context object.
 */
using Se7enRedLines.UI.MVVM;

namespace SOLVARIO.Core.DialogService
{
    public interface IDialogNavigation
    {
        /// <summary>
        /// Typed as object, so readers must cast it to whatever type was stored.
        /// </summary>
        object SharedContext
        {
            get;
            set;
        }

        bool CanGoBack { get; }

        bool CanGoForward { get; }

        void GoBack(NavigationContext context);

        void GoForward(NavigationContext context);

        void Close(NavigationContext context);

        void Reset(NavigationContext context);
    }
}
