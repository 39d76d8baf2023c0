/*
 * Builds file names and temp paths for generated output. It makes random paths under
 * PDEnvironment.TempDir, time-stamped names shown to the user, and image file names whose
 * extension comes from an ImageFormat.
 */
using SOLVARIO.Common;
using System.Drawing.Imaging;
using Se7enRedLines.UI;
using System.IO;
using System;
using System.Text.RegularExpressions;

namespace SOLVARIO.Common.FileSystem
{
	public static class PdFileHelper
	{
		public static string GetRandomFilePath(string fileName = null, string extension = null)
		{
			if (!string.IsNullOrEmpty(fileName))
			{
                // Keeps only ASCII letters, digits, spaces and underscores, so "a/b.c" becomes
                // "abc". A name made only of other characters ends up empty and takes the
                // random-only branch below.
                fileName = Regex.Replace(fileName, "[^a-zA-Z0-9 _]", String.Empty);
			}

			if (string.IsNullOrEmpty(fileName))
            {
                // The extension of the random name is replaced by the requested one.
                return Path.ChangeExtension(
                    Path.Combine(
                        PDEnvironment.TempDir, 
                        Path.GetRandomFileName()), 
                    extension ?? string.Empty);
            }
			else
            {
                // With a name, the random part becomes a folder level, giving TempDir, then the
                // random name, then the cleaned name. That folder is not created here.
                return Path.ChangeExtension(
                    Path.Combine(
                        PDEnvironment.TempDir,
                        Path.GetRandomFileName(),
                        fileName),
                    extension ?? string.Empty);
            }
		}

        private static string GetRandomMediaImageFileName(ImageFormat imageFormat)
        {
            string result = Path.GetRandomFileName();
            var ext = imageFormat.GetExtension();

            result = result + ext;

            return result;
        }

        public static string GetRandomUserFriendlyFileName(string extension)
        {
            // The name is built from local time to the second, so two calls within the same second
            // return the same name.
            string fileName = "ValteVik_" + DateTime.Now.ToString("HH_mm_ss");
            fileName = Path.ChangeExtension(fileName, extension);

            return fileName;
        }

        public static string GetRandomUserFriendlyImageFileName(ImageFormat imageFormat)
        {
            return GetRandomUserFriendlyFileName(imageFormat.GetExtension());
        }

        /// <summary>
        /// A null or empty name yields a random name. Any other name is normalized and then given
        /// the image format's extension.
        /// </summary>
        public static string GetValidMediaImageFileName(ImageFormat imageFormat, string fileName = null)
        {
            if (string.IsNullOrEmpty(fileName))
                return GetRandomMediaImageFileName(imageFormat);
            else
                return GetValidFileName (fileName, imageFormat.GetExtension ());
        }

        public static string GetValidFileName(string fileName, string extension)
        {
            fileName = fileName.NormalizeForFileName();

            fileName = Path.ChangeExtension(fileName, extension);
            return fileName;
        }
	}
}
