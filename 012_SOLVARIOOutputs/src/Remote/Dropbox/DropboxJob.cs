/*
 * Runs a Dropbox upload as a remote output job. DoJob marks the job as uploading, blocks until the
 * uploader's asynchronous deployment finishes, and wraps the primary URI of the result in a
 * single-link package.
 */
using System;
using System.Threading.Tasks;
using SOLVARIO.Common.Job;

namespace SOLVARIO.Outputs.Remote.Dropbox
{
    public class DropboxJob : RemoteOutputJob<DropboxJobConfig>
    {
        private readonly DropboxUploader _uploader;

        public DropboxJob(DropboxUploader uploader, DropboxJobConfig properties) : base(properties)
        {
            _uploader = uploader;
        }

        protected override RemoteOutputPackage DoJob(Object data)
        {
            ChangeJobState(JobState.Uploading, null);

            Task<DeployResult> uploading = _uploader.DeployAsync(data);
            Uri uri = uploading.Result.PrimaryUri;

            return new SingleLinkRemotePackage(uri);
        }
    }
}
