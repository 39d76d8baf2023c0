/*
 * Contract for a dialog that opens a set of page types, modeless or modal, and closes.
 */
using Se7enRedLines.UI.MVVM;

namespace SOLVARIO.Core.DialogService
{
    public interface IDialog
    {
        void Open(System.Type[] pages, NavigationContext context);

        void OpenModal(System.Type[] pages, NavigationContext context);

        void Close();
    }
}
