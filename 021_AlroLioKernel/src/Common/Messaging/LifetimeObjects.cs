using System;
using System.Collections.Generic;
using System.Threading;

namespace AlroLio.Kernel.Common.Messaging {
    /// <summary>
    /// Choosy class for working with ILifetimeObject.
    /// </summary>
    public static class LifetimeObjects {
        private static Dictionary<System.Type, ILifetimeObject> _lifetimeObjects;
        private static Dictionary<System.Type, IObserverComponent> _observableComponents;
        /// <summary>
        /// Timer fires every 10 ms on a thread-pool thread, starting immediately, so components
        /// update off the UI thread.
        /// </summary>
        private static Timer _t;
        private static int _updating;
        private static readonly object _syncRoot;

        //timer period for call back - 10 ms
        private const int TIME_RANGE = 10;

        /// <summary>
        /// Initialization of static constructor.
        /// </summary>
        static LifetimeObjects() {
            _syncRoot = new object();
            _lifetimeObjects = new Dictionary<System.Type, ILifetimeObject>();
            _observableComponents = new Dictionary<System.Type, IObserverComponent>();
    	    _t = new Timer(UpdateComponents, null, 0, TIME_RANGE);
            // Runs inside the static constructor, so the event component is registered before any
            // member of this class is used.
            AddComponent(new EventComponent());
        }

        public static EventComponent Event {
            get { return GetObject<EventComponent>(); }
        }

        /// <summary>
        /// Retuns object by ILifetimeObject interface the specified desiredType.
        /// </summary>
        /// <typeparam name="T">Type to retrieve.</typeparam>
        /// <returns>ILifetimeObject</returns>
        public static T GetObject<T>() where T : class, ILifetimeObject {
            lock (_syncRoot) {
                // Throws KeyNotFoundException when nothing was registered for T.
                return _lifetimeObjects[typeof (T)] as T;
            }
        }

        /// <summary>
        /// Add object to LifetimeObjects.
        /// </summary>
        /// <typeparam name="T">Type to add.</typeparam>
        /// <param name="objToAdd">Instance of object.</param>
        public static void AddObject<T>(T objToAdd) where T : ILifetimeObject {
            lock (_syncRoot) {
                // Keyed by the compile-time type T, not the runtime type, and replaces any earlier
                // entry.
                _lifetimeObjects[typeof (T)] = objToAdd;
            }
        }

        /// <summary>
        /// Retuns object by IObserverComponent interface the specified desiredType.
        /// </summary>
        /// <typeparam name="T">Type to retrieve.</typeparam>
        /// <returns>IObserverComponent.</returns>
        public static T GetComponent<T>() where T : class, IObserverComponent {
            lock (_syncRoot) {
                return _observableComponents[typeof(T)] as T;
            }
        }

        /// <summary>
        /// Add object to LifetimeObjects.
        /// </summary>
        /// <typeparam name="T">Type to add.</typeparam>
        /// <param name="objToAdd">Instance of object.</param>
        public static void AddComponent<T>(T objToAdd) where T : class, IObserverComponent {
            lock (_syncRoot) {
                // Components go into both maps: one is polled by the timer, the other serves
                // GetObject lookups.
                _observableComponents[typeof(T)] = objToAdd;
                _lifetimeObjects[typeof(T)] = objToAdd;
            }
        }

        #region "OBSOLETE"

        /// <summary>
        /// Add object to LifetimeObjects.
        /// </summary>
        /// <param name="type">Typeof type to add.</param>
        /// <param name="observerComponent">Instance of object.</param>
        [Obsolete]
        public static void AddComponent(System.Type type, IObserverComponent observerComponent) {
            lock (_syncRoot) {
                // Add throws on a duplicate type, unlike the generic overloads, which replace the
                // entry.
                _observableComponents.Add(type, observerComponent);
                _lifetimeObjects.Add(type, observerComponent);
            }
        }

        /// <summary>
        /// For backward compatibility.
        /// </summary>
        /// <param name="type">Component type.</param>
        /// <returns>Component cast to an ILifetimeObject</returns>
        [Obsolete]
        public static ILifetimeObject GetComponent(System.Type type) {
            lock (_syncRoot) {
                return _lifetimeObjects[type];
            }
        }

        #endregion  // "Obsolete"

        private static void UpdateComponents(object o) {
            // Guards against overlapping timer callbacks: a tick arriving while an update is still
            // running is skipped.
            if (Interlocked.CompareExchange(ref _updating, 1, 0) != 1) {
                // Locks _syncRoot, so this excludes concurrent AddComponent calls.
                lock (_syncRoot) {
                    foreach (IObserverComponent component in _observableComponents.Values) {
                        component.Update();
                    }
                }
                // Releases the flag for the next tick; an exception in Update skips this line and
                // leaves the flag set.
                Interlocked.Exchange(ref _updating, 0);
            }
        }

        public static void UnInitialize() {
            // The timer is disposed before the objects, and the lock waits for a running tick.
            _t.Dispose();
            lock (_syncRoot) {
                foreach (KeyValuePair<System.Type, ILifetimeObject> pair in _lifetimeObjects) {
                    pair.Value.Dispose();
                }
                _lifetimeObjects.Clear();
                _observableComponents.Clear();
            }
        }
    }
}
