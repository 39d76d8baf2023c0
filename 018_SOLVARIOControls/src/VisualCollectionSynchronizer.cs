/*
 * Mirrors an ObservableCollection of GraphicsBase into a VisualCollection and exposes the pair as
 * an ICollection. While synched, changes to the observable collection reach the visual one through
 * the CollectionChanged handler. Unsynch detaches that handler; after that, Add and Remove on this
 * wrapper still update both sides directly. Changes made straight on the observable collection are
 * no longer mirrored until Synch reattaches the handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;

namespace SOLVARIO.Controls
{
    // Keeps a VisualCollection synchronized with an ObservableCollection.
    // 强制 VisualCollection 保持和 Observable 集合同步
    public class VisualCollectionSynchronizer : ICollection<GraphicsBase>
    {
        private readonly VisualCollection _visualCollection;
        private readonly ObservableCollection<GraphicsBase> _collection;

        /// <summary>
        /// True while OnCollectionChanged is subscribed. Add checks it to decide whether the
        /// handler or this class must add the visual.
        /// </summary>
        private bool _isSynched = true;

        public VisualCollectionSynchronizer(VisualCollection visualCollection,
            ObservableCollection<GraphicsBase> collection)
        {
            _visualCollection = visualCollection;
            _collection = collection;

            // 初始化集合
            foreach (var item in collection)
            {
                _visualCollection.Add(item);
            }
            _collection.CollectionChanged += OnCollectionChanged;

            _isSynched = true;
        }

        public int Count
        {
            get { return _collection.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// When synched, adding to the observable collection fires the handler, which inserts the
        /// visual. This class adds it directly only while unsynched.
        /// </summary>
        public void Add(GraphicsBase item)
        {
            _collection.Add(item);
            if (!_isSynched)
                _visualCollection.Add(item);
        }

        public bool Remove(GraphicsBase item)
        {
            _visualCollection.Remove(item);
            return _collection.Remove(item);
        }

        public bool Contains(GraphicsBase item)
        {
            return _collection.Contains(item);
        }

        public void Clear()
        {
            _collection.Clear();
            _visualCollection.Clear();
        }

        public void CopyTo(GraphicsBase[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }

        public IEnumerator<GraphicsBase> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Reattaching does not copy over changes made straight on the observable collection while
        /// unsynched, so those stay out of step.
        /// </summary>
        public virtual void Synch()
        {
            if (!_isSynched)
            {
                _collection.CollectionChanged += OnCollectionChanged;
                _isSynched = true;
            }
        }

        public virtual void Unsynch()
        {
            if (_isSynched)
            {
                _collection.CollectionChanged -= OnCollectionChanged;
                _isSynched = false;
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // New visuals go to the same positions as in the source: two items added at index
                // 2 go to 2 and 3. Items that are not Visual are skipped and use up no index.
                int nIndex = e.NewStartingIndex;
                foreach (Visual v in e.NewItems.OfType<Visual>())
                {
                    _visualCollection.Insert(nIndex++, v);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (Visual v in e.OldItems.OfType<Visual>())
                {
                    _visualCollection.Remove(v);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Replacement visuals are appended at the end, not put at the old item's position.
                foreach (var item in e.OldItems.OfType<Visual>())
                {
                    _visualCollection.Remove(item);
                }
                foreach (var item in e.NewItems.OfType<Visual>())
                {
                    _visualCollection.Add(item);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _visualCollection.Clear();
            }
        }
    }
}
