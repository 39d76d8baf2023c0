/*
 * Wraps shell launches for files, folders, mail and links. Each method catches any exception from
 * the launch and shows an error box instead of letting it propagate.
 */
using System;
using System.Windows;

namespace SOLVARIO.Core
{
    public static class OSHelper
    {
        public static string GetOSUserName()
        {
            return Environment.UserName;
        }

        /// <summary>Opens Explorer on the file's folder with the file selected.</summary>
        public static void OpenFileInFolder(string path)
        {
            try
            {
                // The path is wrapped in quotes so Explorer keeps a path with spaces as one
                // argument to /select.
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + path + "\"");
            }
            catch (Exception)
            {
                MessageBox.Show("Cannot open the folder.", "Error", MessageBoxButton.OK);
            }
        }

        public static void OpenFile(string path)
        {
            try
            {
                System.Diagnostics.Process.Start(path);
            }
            catch (Exception)
            {
                MessageBox.Show("Cannot open the file.", "Error", MessageBoxButton.OK);
            }
        }

        public static void OpenMail(string mailTo)
        {
            try
            {
                // The string is passed unchanged to Process.Start, so the shell decides which
                // program handles it.
                System.Diagnostics.Process.Start(mailTo);
            }
            catch(Exception)
            {
                MessageBox.Show("Cannot create new mail.", "Error", MessageBoxButton.OK);
            }
        }

        public static void OpenUri(Uri uri)
        {
            try
            {
                // A null uri throws inside the try and also ends in the error box.
                System.Diagnostics.Process.Start(uri.ToString());
            }
            catch (Exception)
            {
                MessageBox.Show("Cannot open the link.", "Error", MessageBoxButton.OK);
            }
        }
    }
}
