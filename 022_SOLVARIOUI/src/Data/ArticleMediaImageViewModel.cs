using System.IO;
using GalaSoft.MvvmLight;
using SOLVARIO.Common;
using SOLVARIO.UI.Data;

namespace SOLVARIO.UI.Data
{
    /// <summary>
    /// Represents a media content of an article step.
    /// </summary>
    public class ArticleMediaImageViewModel : ObservableObject
    {
        private string _path;
        private System.Drawing.Imaging.ImageFormat _imageFormat;

        /// <summary>
        /// Constructs a new instance of the <see cref="ArticleMediaImageViewModel" /> class. 
        /// </summary>
        /// <param name="path">The full path to the media file</param>
        /// <param name="imageFormat">The format of the image</param>
        public ArticleMediaImageViewModel(string path, System.Drawing.Imaging.ImageFormat imageFormat)
        {
            _path = path;
            _imageFormat = imageFormat;
        }

        /// <summary>
        /// The full path to the media file
        /// </summary>
        public string Path
        {
            get { return _path; }
            set
            {
                this.Set("Path", ref _path, value);
            }
        }

        /// <summary>
        /// The format of the image.
        /// </summary>
        public System.Drawing.Imaging.ImageFormat ImageFormat
        {
            get { return _imageFormat; }
            set
            {
                this.Set("ImageFormat", ref _imageFormat, value);
            }
        }

        /// <summary>
        /// The copy also copies the image file to a fresh random path, so the two instances never
        /// share a file. File.Copy throws if the source is missing.
        /// </summary>
        public ArticleMediaImageViewModel Clone()
        {
            // MemberwiseClone copies fields only and shares no change-notification subscribers.
            var img = (ArticleMediaImageViewModel)MemberwiseClone();
            if (!string.IsNullOrEmpty(_path))
            {
                var newPath = PDEnvironment.GetRandomPath();
                File.Copy(_path, newPath);
                img._path = newPath;
            }
            return img;
        }
    }
}
