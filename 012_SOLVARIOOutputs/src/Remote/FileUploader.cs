/*
 * Base for background uploaders that send a prepared local package and collect the resulting
 * links. SetupUpload must be called before the run; Work then calls SetupApi once and the
 * subclass's UploadFile for each file, storing the primary link and any additional links in
 * RemoteFilesPackage and reporting progress after each upload.
 */
using System;
using System.ComponentModel;
using System.IO;
using SOLVARIO.Core.Threading;
using SOLVARIO.Outputs.Local;

namespace SOLVARIO.Outputs.Remote
{
    public abstract class FileUploader : AsyncRunner
    {
        protected abstract string UploadFile(string baseDirectory, string filePath);

        protected abstract void SetupApi();

        protected FileUploader()
        {
            RemoteFilesPackage = new RemoteFilesPackage();
        }

        protected LocalFilesPackage FilesToUpload { get; private set; }

        public RemoteFilesPackage RemoteFilesPackage { get; private set; }

        public void SetupUpload(LocalFilesPackage filesToUpload)
        {
            FilesToUpload = filesToUpload;
        }

        #region Overrides of AsyncRunner

        protected override void Work(object sender, DoWorkEventArgs e)
        {
            SetupApi();
            // A null or unrecognized package falls through to the InvalidOperationException.
            if (FilesToUpload is SingleFileLocalPackage)
            {
                var singlePackage = (SingleFileLocalPackage)FilesToUpload;
                // The full path is split into folder and file name because UploadFile takes them
                // separately.
                RemoteFilesPackage.PrimaryLink = UploadFile(Path.GetDirectoryName(singlePackage.FilePath), Path.GetFileName(singlePackage.FilePath));
                ReportProgress(100, "");
            }
            else if (FilesToUpload is MultipleFilesLocalPackage)
            {
                var multiplePackage = (MultipleFilesLocalPackage)FilesToUpload;
                // Holds the total file count, primary included: with 2 additional files it is 3,
                // and the reports go 100/3 = 33, then 2*100/3 = 66 and 3*100/3 = 100.
                var percentDone = multiplePackage.AdditionalFiles.Length + 1;
                RemoteFilesPackage.PrimaryLink = UploadFile(multiplePackage.Directory, multiplePackage.PrimaryFile);
                ReportProgress((int)(100 / percentDone), "");
                for (var i = 0; i < multiplePackage.AdditionalFiles.Length; i++)
                {
                    var filePath = UploadFile(multiplePackage.Directory, multiplePackage.AdditionalFiles[i]);
                    // Empty links from additional files are skipped, while the primary link is
                    // stored as returned.
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        RemoteFilesPackage.AdditionalLinks.Add(filePath);
                    }
                    ReportProgress((int)((i + 2) * 100 / percentDone), "");
                }
            }
            else
            {
                throw new InvalidOperationException("Unsupported local package.");
            }
        }

        #endregion
    }
}
