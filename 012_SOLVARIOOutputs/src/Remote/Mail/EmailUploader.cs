/*
 * Shares a finished local package by opening a MAPI mail window with the output attached. A
 * single-file package is attached as it is, and a multi-file package is first zipped into a
 * temporary file. UploadFile and SetupApi do nothing here, because all the work happens in Work.
 */
namespace SOLVARIO.Outputs.Remote.Mail
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using SOLVARIO.Common.Logging;
    using SOLVARIO.Core.PDSettings;
    using static SOLVARIO.Core.PDSettings.AppSettings;
    using SOLVARIO.Outputs.Local;
    using SOLVARIO.Outputs.Properties;
    using Ionic.Zip;
    using System.Windows;
    using System.Windows.Threading;

    public class EmailUploader : FileUploader
    {
        /// <summary>
        /// Runs the mail dialog on the WPF dispatcher when an application is running, and on the
        /// calling thread when none is.
        /// </summary>
        protected override void Work(object sender, DoWorkEventArgs e)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(DoShareSync), DispatcherPriority.Normal);                
            }
            else
            {
                DoShareSync();                
            }
        }

        public void DoShareSync()
        {
            try
            {
                var mapi = new MAPI();

                // Packages of any other type attach nothing, but the mail window still opens.
                if (FilesToUpload is SingleFileLocalPackage)
                {
                    var pack = FilesToUpload as SingleFileLocalPackage;

                    mapi.AddAttachment(pack.FilePath);
                }
                else if (FilesToUpload is MultipleFilesLocalPackage)
                {
                    // The zip stores files uncompressed, and each entry keeps its directory
                    // relative to the package directory.
                    string tempPath = Bobasoft.IoC.Resolve<ISettingsManager>().Get<General>().GenerateTempFileName("ValteVikZippedPackage", "zip");
                    var pack = FilesToUpload as MultipleFilesLocalPackage;

                    //Compressing output File
                    var zip = new ZipFile();
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                    zip.AddFile(Path.Combine(pack.Directory, pack.PrimaryFile), Path.GetDirectoryName(pack.PrimaryFile));

                    foreach (var additionalFile in pack.AdditionalFiles)
                    {
                        zip.AddFile(Path.Combine(pack.Directory, additionalFile), Path.GetDirectoryName(additionalFile));
                    }

                    zip.Save(tempPath);

                    mapi.AddAttachment(tempPath);
                }

                var result = mapi.SendMailPopup(Resources.EmailUploader_DoShareSync_Look_through_the_file_s__in_attachment, Resources.EmailUploader_DoShareSync_I_have_generated_this_using_ValteVik_);
                // A nonzero MAPI code is thrown and then caught below, so a failure is only logged
                // and never reaches the caller.
                if (result != 0)
                {
                    throw new Exception(string.Format(Resources.EmailUploader_DoShareSync_MAPI_returned_error_code___0_, result));
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Warn("EmailUploader:DoShare()");
                SystemLog.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Returns no URL, since email delivery yields no public link.
        /// </summary>
        protected override string UploadFile(string baseDirectory, string filePath)
        {
            return null;
        }

        protected override void SetupApi()
        {
        }
    }
}
