using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Forms.Clipboard;
using IDataObject = System.Windows.Forms.IDataObject;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;

using Microsoft.Win32;

using SOLVARIO.Common;


namespace BelreVia.Metro {
    internal class ClipboardHelper {
        /// <summary>
        /// Copies the provided object instance to clipboard.
        /// Data format is based on object's type name.
        /// </summary>
        /// <typeparam name="T">Type of the object to set.</typeparam>
        /// <param name="toSet">The instance of the object.</param>
        [Obsolete]
        public static void CopyObjectToClipboard<T>(T toSet) {
            System.Windows.Forms.Clipboard.SetDataObject(toSet);
            return;
        }

        /// <summary>
        /// Gets the object of the specified type from the clipboard.
        /// The data format is based on the provided type name.
        /// </summary>
        /// <typeparam name="T">Type of the object to get from the clipboard.</typeparam>
        /// <returns>T if found, null otherwise.</returns>
        public static T GetFromClipboard<T>() where T : class {
            try {
                IDataObject data = System.Windows.Forms.Clipboard.GetDataObject();

                if (data != null) {
                    // A bitmap takes precedence over the type-specific format; when T is not
                    // compatible with Image, the as cast gives null even if a T object is also on
                    // the clipboard.
                    if (data.GetDataPresent(DataFormats.Bitmap)) {
                        return (System.Drawing.Image)data.GetData(DataFormats.Bitmap) as T;
                    }

                    // The format name is the full type name, matching what CopyToClipboard writes.
                    string format = typeof(T).FullName;
                    if (data.GetDataPresent(format)) {
                        return data.GetData(format) as T;
                    }
                }

                return null;
            }
            catch (Exception ex) {
                PDLog.Error(ex, "ClipboardHelper.GetFromClipboard()");
                return null;
            }
        }

        public static void CopyToClipboard<T>(T obj) {
            // Null or non-serializable objects are skipped silently, because the data is stored in
            // a custom format.
            if (!IsSerializable(obj)) {
                return;
            }
            try {
                DataFormats.Format format = DataFormats.GetFormat(obj.GetType().FullName);
                var dataObject = new DataObject();
                // Passing false for autoConvert keeps the data available only under this exact
                // format name.
                dataObject.SetData(format.Name, false, obj);
                // false means the data is not left on the clipboard after the application exits.
                System.Windows.Forms.Clipboard.SetDataObject(dataObject, false);
            }
            catch (Exception ex) {
                PDLog.Error(ex);
            }
        }

        private static bool IsSerializable(object obj) {
            return obj != null && obj.GetType().IsSerializable;
        }

    }
    public static class FileDialogHelper {

        public static OpenFileDialog GetImageOpenDialog(bool multiselect) {
            var dialog = new OpenFileDialog();
            dialog.Multiselect = multiselect;
            dialog.DefaultExt = ".jpg";
            // Only one filter entry exists, so DefaultExt is appended only when a typed name has
            // no extension.
            dialog.Filter = "All Image files|*.jpg;*.jpeg;*.bmp;*.png";
            return dialog;
        }

    }
}
