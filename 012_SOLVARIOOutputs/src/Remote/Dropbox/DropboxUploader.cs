/*
 * Deploys a single item to Dropbox and returns its shareable link as the deployment result.
 * DoDeployment opens a DropboxAPIV1 client for the account, disposed when the call ends, and
 * dispatches on the data type. An article step with image media is rendered to a temporary image
 * file and uploaded under a random name. A single-file local package is uploaded under its own
 * file name, and every other type throws. Uploads block on the result, log any failure and rethrow
 * it.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Outputs.Data;
using SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI;
using SOLVARIO.UI;
using Se7enRedLines.UI;
using System;
using System.IO;

namespace SOLVARIO.Outputs.Remote.Dropbox
{
    public class DropboxUploader : Deployer
    {
        private readonly DropboxAccount _account;

        public DropboxUploader(DropboxAccount account)
        {
            _account = account;
        }

        protected override DeployResult DoDeployment(object data)
        {
            using (var dropboxApi = new DropboxAPIV1(new DropboxAPIV1Config(_account), _cancellationToken.Token))
            {
                if (data is DocumentArticleStep)
                {
                    var step = data as DocumentArticleStep;

                    return DoDeploy(step, dropboxApi);
                }
                else if (data is OutputDocumentBase)
                {
                    throw new NotImplementedException("Support for OutputDocument hasn't been implemented");
                }
                else if (data is SOLVARIO.Common.Job.SingleFileLocalPackage)
                {
                    var zip = data as SOLVARIO.Common.Job.SingleFileLocalPackage;

                    return DoDeploy(zip.FilePath, dropboxApi);
                }
                else if (data is SOLVARIO.Common.Job.MultipleFilesLocalPackage)
                {
                    throw new NotImplementedException("Support for MultipleFilesLocalPackage hasn't been implemented");
                }
                else
                {
                    throw new NotSupportedException(string.Format("Unsupported data type {0}", data.GetType()));
                }
            }
        }

        private DeployResult DoDeploy(DocumentArticleStep step, DropboxAPIV1 api)
        {
            if (step.Media is DocumentArticleMediaImage)
            {
                var image = step.Media as DocumentArticleMediaImage;

                // The extension from the image format names both the temporary file and the
                // uploaded file.
                string format = ImageFormatHelper.GetExtension(image.ImageFormat);

                string tempFilePath = PdFileHelper.GetRandomFilePath(null, format);

                // Rendered at quality 100 and scale 1 before the upload reads the file back.
                MediaImageRenderer.Render(image, tempFilePath, _cancellationToken.Token, 100, 1d);

                try
                {
                    // A Guid in N format plus the extension gives each upload a fresh name in the
                    // account's root upload path.
                    UploadResponse response = api.UploadAsync(new UploadRequest(string.Empty, File.ReadAllBytes(tempFilePath), Path.ChangeExtension(Guid.NewGuid().ToString("N"), format), true)).Result;

                    return new DeployResult(new Uri(response.File.SharableLink));
                }
                catch (Exception ex)
                {
                    Common.PDLog.Error(ex, null);

                    throw;
                }
                finally
                {
                    // The temporary image is removed whether the upload succeeds or fails.
                    File.Delete(tempFilePath);
                }
            }

            throw new NotSupportedException("Only media image supported");
        }

        private DeployResult DoDeploy(string filePath, DropboxAPIV1 api)
        {
            try
            {
                // Uploaded with overwrite set, so a file of the same name under the root upload
                // path is replaced.
                UploadResponse response = api.UploadAsync(new UploadRequest(string.Empty, File.ReadAllBytes(filePath), Path.GetFileName(filePath), true)).Result;

                return new DeployResult(new Uri(response.File.SharableLink));
            }
            catch (Exception ex)
            {
                Common.PDLog.Error(ex, null);

                throw;
            }
        }
    }
}
