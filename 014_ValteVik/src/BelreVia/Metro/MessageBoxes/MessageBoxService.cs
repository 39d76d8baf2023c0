/*
 * Shows dialogs modally: input prompts through the custom input window, plain messages through the
 * WPF MessageBox with mapped buttons and icon.
 */
using System;
using GalaSoft.MvvmLight;
using SOLVARIO.Core.UI;

namespace BelreVia.Metro.MessageBoxes
{
    public class MessageBoxService : IMessageBoxService
    {
        public void ShowInput(string caption, 
                              string text, 
                              string input,
                              MessageBoxButton button, 
                              Func<string, MessageBoxResult, bool> callback,
                              string topComment,
                              MessageBoxOptions options)
        {
            var win = new MessageBoxInputWindow(caption, text, input, button, callback, topComment, options);
            // Blocks until the window closes; results reach the caller only through the callback,
            // which the window's commands invoke.
            win.ShowDialog();
        }

        public void ShowMsg(string caption, 
                            string text, 
                            MessageBoxButton button, 
                            MessageBoxIcon icon,
                            Action<MessageBoxResult> callback)
        {
            var btn = MessageBoxMapping.Map(button);
            var btni = MessageBoxMapping.Map(icon);
            // Also modal; the callback, if given, runs after the box closes, with the result
            // converted by name because the two enums are distinct types.
            var result = System.Windows.MessageBox.Show(text, caption, btn, btni);
            // Both enums name the same five results.
            if (callback != null) callback((MessageBoxResult)Enum.Parse(typeof(MessageBoxResult), result.ToString()));
        }
    }
}
