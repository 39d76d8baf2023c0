/*
 * Uploads each file of a package to ImageShack through ImageShackAPIV2 and returns a link built
 * from the uploaded image's direct link.
 */
using System.IO;
using AlroLio.Kernel.Common.Logging;
using SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI;

namespace SOLVARIO.Outputs.Remote.ImageShack
{
    public class ShackUploader : FileUploader
    {

        public const string ImageShackApiKey = "YOUR_IMAGESHACK_API_KEY";
        
        private readonly ShackAccount _account;

        public ShackUploader(ShackAccount account)
        {
            _account = account;
        }

        protected override string UploadFile(string baseDirectory, string filePath)
        {
            var fullPath = Path.Combine(baseDirectory, filePath);
       
            try
            {
                var imageShackAccount = new ImageShackAPIV2Config(null);
                var api = new ImageShackAPIV2(imageShackAccount);

                var res = api.UploadImage(new UploadSingleRequestV2(File.ReadAllBytes(fullPath), null, string.Empty, string.Empty, false)).Result;
                return "http://" + res.Image.DirectLink;
            }
            catch (System.Exception ex)
            {
                // Errors are logged and rethrown, so the background run of FileUploader still
                // fails.
                DoubleAppLog.Instance.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Nothing to prepare, since each upload creates its own API object.
        /// </summary>
        protected override void SetupApi()
        {
        }
    }
}
