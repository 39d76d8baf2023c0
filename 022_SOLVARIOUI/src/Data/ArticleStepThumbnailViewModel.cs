using GalaSoft.MvvmLight;

namespace SOLVARIO.UI.Data
{
    /// <summary>
    /// Thumbnail source for a step. It holds either an ImageSource or a path string, so ImageSource
    /// is typed as object.
    /// </summary>
    public class ArticleStepThumbnailViewModel : ObservableObject
    {
        private object _imageSource;

        /// <summary>
        /// Constructor with Freezable as an argument. 
        /// </summary>
        /// <param name="source">Any Freezable object</param>
        public ArticleStepThumbnailViewModel(System.Windows.Media.ImageSource source)
        {
            ImageSource = source;
        }

        /// <summary>
        /// Constructor with path as an argument. 
        /// </summary>
        /// <param name="path">Path as a string</param>
        public ArticleStepThumbnailViewModel(string path)
        {
            ImageSource = path;
        }

        /// <summary>
        /// Consumers must handle both ImageSource and string values.
        /// </summary>
        public object ImageSource 
        {
            get { return _imageSource; }
            set
            {
                this.Set("ImageSource", ref _imageSource, value);
            }
        }
    }
}
