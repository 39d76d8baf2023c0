/*
 * Runs one media-image render as a job and wraps the result in a RenderJobPackage. The
 * constructor's path selects the output: with a path the image is written to that file, and
 * without one it is kept in memory. The job's cancellation token is passed to the renderer so that
 * its checks between steps see the job being cancelled.
 */
using System;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Job;
using SOLVARIO.UI;

namespace SOLVARIO.UI
{
    /// <summary>
    /// 이미지를 렌더링 시킨다.
    /// </summary>
    public class MediaImageRenderJob : JobBase
    {
        #region Variables
        readonly DocumentArticleMediaImage _mediaImage;
        readonly string _path;
        #endregion

        #region Constructor

        /// <summary>
        /// 생성자
        /// </summary>
        public MediaImageRenderJob(Guid id, DocumentArticleMediaImage mediaImage) : this(id, mediaImage, null)
        {

        }

        /// <summary>
        /// 생성자
        /// </summary>
        public MediaImageRenderJob(Guid id, DocumentArticleMediaImage mediaImage, string path)
        {
            _mediaImage = mediaImage;
            _path = path;
        }

        #endregion

        #region Methods

        /// <summary>
        /// 실제 작업이 수행된다.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override JobPackage DoJobInternal(object data)
        {
            this.TryCancel();
            RenderedImage result;
            // A null or empty path returns bytes in RenderedImage.Data; otherwise the file is
            // written and PhysicalPath is set. Quality and scale keep their defaults of 100 and 1,
            // so the renderer always takes its direct encoder path here.
            if (string.IsNullOrEmpty(_path))
            {
                result = MediaImageRenderer.Render(_mediaImage, _cancellationToken.Token);
            }
            else
            {
                result = MediaImageRenderer.Render(_mediaImage, _path, _cancellationToken.Token);
            }
            this.TryCancel();
            return new RenderJobPackage(result);
        }

        #endregion
    }
}
