using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using SOLVARIO.UI.Data;

namespace SOLVARIO.UI.Drawing
{
    /// <summary>
    /// Keeps the canvas's visual collection in step with its drawings (the UIMedia counterpart
    /// of SOLVARIO.Controls.VisualCollectionSynchronizer).
    /// </summary>
    public class VisualCollectionSynchronizer
    {
        private readonly VisualCollection _visualCollection;
        private readonly ObservableCollection<UIMediaDrawing> _collection;
        private bool _isSynched;

        /// <summary>
        /// Items already present are added first; only later changes come through the event.
        /// </summary>
        public VisualCollectionSynchronizer(VisualCollection visualCollection, ObservableCollection<UIMediaDrawing> collection)
        {
            _visualCollection = visualCollection;
            _collection = collection;
            foreach (var item in collection)
                _visualCollection.Add(item);
            Synch();
        }

        /// <summary>
        /// The flag keeps the handler from being attached twice.
        /// </summary>
        public void Synch()
        {
            if (_isSynched) return;
            _collection.CollectionChanged += OnCollectionChanged;
            _isSynched = true;
        }

        public void Unsynch()
        {
            if (!_isSynched) return;
            _collection.CollectionChanged -= OnCollectionChanged;
            _isSynched = false;
        }

        /// <summary>
        /// Old items are removed first, so a Move takes the visual out before putting it back at
        /// its new index.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Visual v in e.OldItems.OfType<Visual>())
                    _visualCollection.Remove(v);
            if (e.Action == NotifyCollectionChangedAction.Reset)
                _visualCollection.Clear();
            if (e.NewItems != null)
            {
                // A starting index of -1 appends. Otherwise the visuals must stand at the same
                // positions as the drawings.
                int index = e.NewStartingIndex < 0 ? _visualCollection.Count : e.NewStartingIndex;
                foreach (Visual v in e.NewItems.OfType<Visual>())
                    _visualCollection.Insert(index++, v);
            }
        }
    }
}
