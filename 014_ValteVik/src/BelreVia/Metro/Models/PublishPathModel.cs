/*
 * Describes a publish destination by id, name and path, carrying an untyped container object
 * beside them.
 */
using GalaSoft.MvvmLight;

namespace BelreVia.Metro.Models
{
    public class PublishPathModel : ObservableObject
    {
        private string _name;
        private string _path;

        public PublishPathModel(string id, string name, string path, object actualContainer)
        {
            Id = id;
            // The constructor writes the backing fields directly, so building an instance raises
            // no change notifications.
            _name = name;
            _path = path;
            ActualContainer = actualContainer;
        }

        /// <summary>
        /// Id and ActualContainer never notify on change.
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

        public object ActualContainer { get; set; }
    }
}
