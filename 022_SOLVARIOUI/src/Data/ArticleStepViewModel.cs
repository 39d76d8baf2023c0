using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using SOLVARIO.Common;
using SOLVARIO.Common.Job;

namespace SOLVARIO.UI.Data
{
    /// <summary>
    /// Represents a single step of an article.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Step: Number = {Number}, Title = {Title}")]
    public class ArticleStepViewModel : ObservableObject, IDraggableItem
    {
        private string _number;
        private string _title, _description, _category;
        private ArticleMediaImageViewModel _image;
        private ArticleStepThumbnailViewModel _thumbnail;
        private ArticleSectionViewModel _section;
        private ObservableCollection<UIMediaDrawing> _drawings;
        /// <summary>
        /// Resolved from the container under the "priority" key when the step is created.
        /// </summary>
        private IJobManager _jobManager; 


        /// <summary>
        /// Constructs a new instance of the step.
        /// </summary>
        /// <param name="id">The unique identifier of the step.</param>
        public ArticleStepViewModel(Guid id)
        {
            // The step starts with empty title and description, no image, and a drawings
            // collection that is already hooked for thumbnail refresh.
            this.Id = id;
            _drawings = new ObservableCollection<UIMediaDrawing>();
            _title = string.Empty; 
            _description = string.Empty; 
            _drawings.CollectionChanged += OnDrawingsChanged;
            PropertyChanged += OnPropertyChanged;
            // The runtime context and its IoC container must be ready before any step is
            // constructed.
            _jobManager = PDRuntimeContext.Current.IoC.Resolve<IJobManager>("priority"); 
        }

        /// <summary>
        /// Unique identifier of the step. 
        /// </summary>
        public Guid Id { get; protected set; }

        /// <summary>
        /// The step's number to be displayed
        /// </summary>
        public string Number
        {
            get { return _number; }
            set
            {
                this.Set("Number", ref _number, value);
            }
        }

        /// <summary>
        /// The step's title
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
        /// The step's description
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                this.Set("Description", ref _description, value);
            }
        }

        /// <summary>
        /// The category of the step.
        /// </summary>
        public string Category
        {
            get { return _category; }
            set
            {
                this.Set("Category", ref _category, value);
            }
        }

        /// <summary>
        /// The image of the step.
        /// </summary>
        public ArticleMediaImageViewModel Image
        {
            get { return _image; }
            set
            {
                this.Set("Image", ref _image, value);
            }
        }

        /// <summary>
        /// Thumbnail of an article to be displayed in the steps list.
        /// </summary>
        public ArticleStepThumbnailViewModel Thumbnail
        {
            get { return _thumbnail; }
            protected set
            {
                this.Set("Thumbnail", ref _thumbnail, value);
            }
        }

        /// <summary>
        /// Section, that article step belongs to.  
        /// </summary>
        public ArticleSectionViewModel Section
        {
            get { return _section; }
            set
            {
                this.Set("Section", ref _section, value);
            }
        }

        public ObservableCollection<UIMediaDrawing> Drawings
        {
            get { return _drawings; }
            protected set
            {
                this.Set<ObservableCollection<UIMediaDrawing>>("Drawings", ref _drawings, value);
            }
        }

        object IDraggableItem.Id
        {
            get { return Id; }
        }

        bool IDraggableItem.SupportGrouping
        {
            get { return true; }
        }

        IDraggableGroupItem IDraggableItem.Group
        {
            get { return Section; }
            set { Section = value as ArticleSectionViewModel; }
        }

        /// <summary>
        /// Makes a deep copy of the step.
        /// </summary>
        /// <returns>A new instance of the <see cref="ArticleStepViewModel" /> class</returns>
        public ArticleStepViewModel Clone()
        {
            // The copy keeps the original's field references until replaced below. Its copied
            // PropertyChanged listeners (the original's among them) are dropped and, as in the
            // constructor, it listens to itself. Image must not be null, or Image.Clone throws.
            var step = (ArticleStepViewModel)MemberwiseClone();
            step.PropertyChanged -= PropertyChangedHandler;
            step.PropertyChanged += step.OnPropertyChanged;
            step.Image = Image.Clone(); 
            // The section is cloned as well, so the copy points to a separate section object with
            // the same Id.
            step.Section = Section != null ? Section.Clone() : null; 
            // Drawings is replaced, and the new collection refreshes the copy's own thumbnail.
            step.Drawings = new ObservableCollection<UIMediaDrawing>(Drawings.Select(d => d.Clone()));
            step.Drawings.CollectionChanged += step.OnDrawingsChanged;
            return step; 
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Image")
            {
               RerenderThumbnail(); 
            }
        }

        private void OnDrawingsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
           RerenderThumbnail(); 
        }

        /// <summary>
        /// The thumbnail is rebuilt from the image path only. Drawings trigger the rebuild but are
        /// not rendered into it.
        /// </summary>
        protected void RerenderThumbnail()
        {
            if (Image == null || string.IsNullOrEmpty(Image.Path))
            {
                Thumbnail = null; 
                return;
            }

            Thumbnail = new ArticleStepThumbnailViewModel(Image.Path); 

          
        }
    }
}
