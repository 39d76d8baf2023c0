/*
 * Describes a publish folder node with a name, a path and child folders, forming a tree through
 * Folders.
 */
using GalaSoft.MvvmLight;

namespace BelreVia.Metro.Models
{
    public class PublishFolderModel : ObservableObject
    {
        private string _name;
        private string _path;
        private PublishFolderModel[] _folders;

        /// <summary>
        /// Id and ActualFolder are plain properties, so changing them raises no notification;
        /// ActualFolder holds an object of any type beside the node.
        /// </summary>
        public string Id { get; set; }

        public string Name
        {
            get { return _name; }
            set { Set("Name", ref _name, value); }
        }

        public string Path
        {
            get { return _path; }
            set { Set("Path", ref _path, value); }
        }

        public PublishFolderModel[] Folders
        {
            get { return _folders; }
            set { Set("Folders", ref _folders, value); }
        }

        public object ActualFolder { get; set; }

    }
}
