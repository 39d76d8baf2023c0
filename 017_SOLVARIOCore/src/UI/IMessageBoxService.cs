/*
 * Declares message-box buttons, results and icons, and a service that shows text or input boxes.
 * It reports the user's choice through callbacks instead of return values.
 */
using System;

namespace SOLVARIO.Core.UI
{
    public enum MessageBoxButton
    {
        OK,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    public enum MessageBoxResult
    {
        /// <summary>
        /// None is the default value and matches no button.
        /// </summary>
        None,
        OK,
        Cancel,
        Yes,
        No
    }

    public enum MessageBoxIcon
    {
        Information,
        Warning,
        Error
    }

    public interface IMessageBoxService
    {
        /// <summary>
        /// The callback receives the entered text and the result of the pressed button.
        /// </summary>
        void ShowInput(
            string caption,
            string text,
            string input,
            MessageBoxButton button,
            Func<string, MessageBoxResult, bool> callback,
            string topComment,
            MessageBoxOptions options);
        void ShowMsg(string caption, string text, MessageBoxButton button, MessageBoxIcon icon, Action<MessageBoxResult> callback);
    }
}
