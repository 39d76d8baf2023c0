using System_DateTime = System.DateTime;
using System.Collections.ObjectModel;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.FileSystem;
using GalaSoft.MvvmLight;

namespace SOLVARIO.UI.Data
{
    /// <summary>
    /// Article view model. Description and Author edits mark it dirty; Title, Steps and Sections
    /// edits do not.
    /// </summary>
    public class ArticleViewModel : DocumentBaseViewModel
    {
        private string _title;
        private string _description;
        private string _author;
        private bool _isDirty;
        private ObservableCollection<ArticleStepViewModel> _steps;
        private ObservableCollection<ArticleSectionViewModel> _sections;

        public ArticleViewModel(string title, string description, string author, 
                                System_DateTime modifiedAt, string originalFilePath)
            : base(modifiedAt, originalFilePath)
        {
            this._title = title;
            this._description = description;
            this._author = author;
            // These go through the setters, so change notifications fire while the object is still
            // being built.
            this.Steps = new ObservableCollection<ArticleStepViewModel>();
            this.Sections = new ObservableCollection<ArticleSectionViewModel>(); 
        }

        /// <summary>
        /// The article's title
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                this.Set("Title", ref _title, value);
            }
        }

        /// <summary>
        /// The article's description
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (this.Set("Description", ref _description, value))
                {
                    this.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// The author's full name
        /// </summary>
        public string Author
        {
            get { return _author; }
            set
            {
                if (this.Set("Author", ref _author, value))
                {
                    this.IsDirty = true;
                }
            }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                this.Set("IsDirty", ref _isDirty, value);
            }
        }

        /// <summary>
        /// Collection of the article's steps
        /// </summary>
        public ObservableCollection<ArticleStepViewModel> Steps
        {
            get { return _steps; }
            set
            {
                this.Set("Steps", ref _steps, value);
            }
        }

        public ObservableCollection<ArticleSectionViewModel> Sections
        {
            get { return _sections; }
            set
            {
                this.Set("Sections", ref _sections, value);
            }
        }

      
        /// <summary>
        /// The relative (relatively to the article Path) name to the directory with media content of the article. 
        /// </summary>
        public string MediaDir { get; set; }

        public string ManualOriginalFilePath { get; set; }

        /// <summary>
        /// Gets the full path to the article image file. 
        /// </summary>
        /// <param name="fileName">Optional file name. If not specified the new uniq file name will be generated.</param>
        /// <returns>Full path to the image file</returns> 
        public string GetValidMediaImagePath(System.Drawing.Imaging.ImageFormat imageFormat, string fileName = null)
        {
            // MediaDir must be set first, because Path.Combine throws on null. The file name comes
            // from PdFileHelper and is not created on disk here.
            return System.IO.Path.Combine(MediaDir, PdFileHelper.GetValidMediaImageFileName(imageFormat, fileName));
        }
    }
}
