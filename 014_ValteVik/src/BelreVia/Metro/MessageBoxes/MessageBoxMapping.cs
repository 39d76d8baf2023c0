/*
 * Translates the shared button and icon enums into the WPF MessageBox enums through extension
 * methods.
 */
using WinMessageBox = System.Windows.MessageBox;
using WinMessageBoxButton = System.Windows.MessageBoxButton;
using WinMessageBoxResult = System.Windows.MessageBoxResult;
using WinMessageBoxImage = System.Windows.MessageBoxImage;
using Ext = SOLVARIO.Core.UI;

namespace BelreVia.Metro.MessageBoxes
{
    public static class MessageBoxMapping
    {
        /// <summary>
        /// OK, OkCancel, YesNo and YesNoCancel map one to one; any other value falls back to a
        /// single OK button.
        /// </summary>
        public static WinMessageBoxButton Map(this Ext.MessageBoxButton value)
        {
            switch (value)
            {
                case Ext.MessageBoxButton.OK:
                    return WinMessageBoxButton.OK;
                case Ext.MessageBoxButton.OkCancel:
                    return WinMessageBoxButton.OKCancel;
                case Ext.MessageBoxButton.YesNo:
                    return WinMessageBoxButton.YesNo;
                case Ext.MessageBoxButton.YesNoCancel:
                    return WinMessageBoxButton.YesNoCancel;
            }

            return WinMessageBoxButton.OK;
        }

        /// <summary>
        /// Asterisk, Hand and Exclamation share values with WPF's Information, Error and Warning,
        /// so each icon keeps its meaning; any other value shows no icon.
        /// </summary>
        public static WinMessageBoxImage Map(this Ext.MessageBoxIcon value)
        {
            switch (value)
            {
                case Ext.MessageBoxIcon.Information:
                    return WinMessageBoxImage.Asterisk;
                case Ext.MessageBoxIcon.Error:
                    return WinMessageBoxImage.Hand;
                case Ext.MessageBoxIcon.Warning:
                    return WinMessageBoxImage.Exclamation;
            }

            return WinMessageBoxImage.None;
        }
    }
}
