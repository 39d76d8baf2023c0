/*
 * Declares the message-box kinds and a service that registers dialogs by name, fetches them back
 * by that name and opens message boxes with actions.
 */
using System.Windows;

#pragma warning disable 1591

namespace SOLVARIO.Core.DialogService
{
    public enum MessageBoxType
    {
        /// <summary>
        /// None is zero, the enum's default value.
        /// </summary>
        None = 0,
        Info,
        Warning,
        Error
    }

    public interface IDialogService
    {
        #region Public Methods and Operators

        DialogContext GetDialog(string name);

        DialogBuilder AddDialog<TDialog>(string name) where TDialog : IDialog;

        void OpenMsgBox(MessageBoxType type, params MessageBoxAction[] actions);

        #endregion
    }
}
