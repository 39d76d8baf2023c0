/*
 * Implements a polled publish/subscribe channel keyed by EventIDs that compare by number.
 * Subscribe, Unsubscribe and PostEvent only queue work under their own locks. Nothing reaches a
 * listener until Update applies the queued removals, then the queued additions, and then
 * dispatches each queued event to the callbacks registered for its ID. The static constructor
 * first runs EventInitialiser, which reflects over the loaded assemblies. It gives the public
 * EventID fields of classes marked with EventIDAttribute freshly numbered instances and records
 * each one in EventIDCache for lookup by number or name.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BelreVia.Common.Messaging;

#pragma warning disable 420
namespace AlroLio.Kernel.Common.Messaging {
    /// <summary>
    /// Carries no data itself; posters pass a derived type, and PostEvent does not check it for
    /// null.
    /// </summary>
    public class EventComponentArgs : EventArgs {}

    /// <summary>
    /// Immutable record of one PostEvent call, held in a queue until the next ProcessEvent
    /// dispatches it.
    /// </summary>
    public class QueuedEvent {
        private EventID _eventID;
        private object _sender;
        private EventComponentArgs _args;

        public QueuedEvent(EventID eventID, object sender, EventComponentArgs args) {
            _eventID = eventID;
            _sender = sender;
            _args = args;
        }

        public EventID ID {
            get { return _eventID; }
        }

        public EventComponentArgs Args {
            get { return _args; }
        }

        public object Sender {
            get { return _sender; }
        }
    }


    /// <summary>
    /// A manager that deals with registration and dispatching of events.
    /// </summary>
    public class EventComponent : IObserverComponent, IDisposable {
        /// <summary>
        /// These are double-buffered queues. PostEvent appends to the inactive list, and
        /// ProcessEvent swaps the two lists so that events posted during dispatch wait for the next
        /// tick.
        /// </summary>
        private List<QueuedEvent> _eventQueueInactive = new List<QueuedEvent>();
        private List<QueuedEvent> _eventQueueActive = new List<QueuedEvent>();
        /// <summary>
        /// Listener lists per event. Lookups rely on EventID equality and hashing by number, so
        /// distinct instances with the same number share one list.
        /// </summary>
        private SafeDictionary<EventID, List<EventListenerEntry>> _listeners = new SafeDictionary<EventID, List<EventListenerEntry>>();
        /// <summary>
        /// Pending subscribe and unsubscribe requests, applied only inside Update so the listener
        /// lists do not change from other threads between ticks.
        /// </summary>
        private List<EventSubscribeUnsubscribeItem> _listenersToAdd = new List<EventSubscribeUnsubscribeItem>();
        private List<EventSubscribeUnsubscribeItem> _listenersToRemove = new List<EventSubscribeUnsubscribeItem>();

        /// <summary>
        /// Runs once before the type is first used, so EventID fields in the assemblies loaded at
        /// that moment are filled in; assemblies loaded later are not scanned by this call.
        /// </summary>
        static EventComponent() {
            EventInitialiser.Init();
        }

        /// <summary>
        /// Moves each pending subscription into the listener list for its ID, creating the list on
        /// first use. Locks are taken pending list first, then _listeners. Subscribing the same
        /// owner twice adds two entries, and the callback then runs twice per event.
        /// </summary>
        protected void AddNewListeners() {
            lock (_listenersToAdd) {
                lock (_listeners) {
                    foreach (EventSubscribeUnsubscribeItem item in _listenersToAdd) {
                        List<EventListenerEntry> listenerList;
                        if (false == _listeners.TryGetValue(item.ID, out listenerList)) {
                            listenerList = new List<EventListenerEntry>();
                            _listeners.Add(item.ID, listenerList);
                        }
                        listenerList.Add(new EventListenerEntry(item.Owner, item.CallBack));
                    }
                }
                _listenersToAdd.Clear();
            }
        }

        /// <summary>
        /// For each pending request, removes every entry whose owner is the same object from that
        /// event's list. Requests for an ID without a list do nothing, and emptied lists stay in
        /// the dictionary.
        /// </summary>
        protected void RemoveListeners() {
            lock (_listenersToRemove) {
                lock (_listeners) {
                    foreach (EventSubscribeUnsubscribeItem item in _listenersToRemove) {
                        List<EventListenerEntry> listenerList;
                        if (_listeners.TryGetValue(item.ID, out listenerList)) {
                            listenerList.RemoveAll(item.RemovePredicate);
                        }
                    }
                }
                _listenersToRemove.Clear();
            }
        }

        /// <summary>
        /// Dispatches events in posting order, and each event to its listeners in subscription
        /// order; an event whose ID has no listener list is dropped.
        /// </summary>
        protected void ProcessEvent() {
            //Swap the queues so we don't block the listeners
            lock (_eventQueueActive) {
                lock (_eventQueueInactive) {
                    List<QueuedEvent> eventSwap = _eventQueueActive;
                    _eventQueueActive = _eventQueueInactive;
                    _eventQueueInactive = eventSwap;
                }
            }
            // After the swap, _eventQueueActive refers to the list that collected posts since the
            // last tick.
            lock (_eventQueueActive) {
                try {
                    lock (_listeners) {
                        foreach (QueuedEvent queuedEvent in _eventQueueActive) {
                            List<EventListenerEntry> listenerList;
                            if (_listeners.TryGetValue(queuedEvent.ID, out listenerList)) {
                                foreach (EventListenerEntry listener in listenerList) {
                                    // Callbacks run on the timer thread while the listener lock is
                                    // held; an exception stops dispatch and the rest of the queue is dropped.
                                    listener.CallBack(queuedEvent.ID, queuedEvent.Sender, queuedEvent.Args);
                                }
                            }
                        }
                    }
                } finally {
                    // Runs even when a callback throws, so no event of this batch is dispatched a
                    // second time on the next tick.
                    _eventQueueActive.Clear();
                }
            }
        }

        #region IObserverComponent

        public void Update() {
            // Pending removals are applied before subscribes; Unsubscribe drops pending subscribes
            // of the same owner and event, so a subscribe and unsubscribe queued in the same tick leave no entry.
            RemoveListeners();
            AddNewListeners();
            // Dispatch comes last, so a listener that subscribes before an event is posted
            // receives it in the same tick: Subscribe, PostEvent, Update delivers the event once.
            ProcessEvent();
        }

        #endregion

        #region IEventService

        /// <summary>
        /// Only queues the request and always returns true; the listener takes part from the next
        /// Update. The delegate is stored as given.
        /// </summary>
        public bool Subscribe(EventID eventID, object owner, EventDelegate eventDelegate) {
            lock (_listenersToAdd) {
                _listenersToAdd.Add(new EventSubscribeUnsubscribeItem(eventID, owner, eventDelegate));
            }
            return true;
        }

        /// <summary>
        /// Queues removal of every listener this owner has for the event and cancels its pending
        /// subscriptions. The delegate plays no part here, and the result is always false.
        /// </summary>
        public bool Unsubscribe(EventID eventID, object owner) {
            lock (_listenersToRemove) {
                _listenersToRemove.Add(new EventSubscribeUnsubscribeItem(eventID, owner));
            }
            lock (_listenersToAdd) {
                // Equals compares event IDs by number, while owners are compared by reference.
                _listenersToAdd.RemoveAll(pending => Equals(pending.ID, eventID) && pending.Owner == owner);
            }
            return false;
        }

        /// <summary>
        /// A null ID is rejected because dispatch looks listeners up by it; sender and args are
        /// passed through unchecked, and the result is always true.
        /// </summary>
        public bool PostEvent(EventID eventID, object sender, EventComponentArgs args) {
            if (eventID == null) {
                throw new ArgumentNullException("eventID");
            }
            lock (_eventQueueInactive) {
                _eventQueueInactive.Add(new QueuedEvent(eventID, sender, args));
            }
            return true;
        }

        #endregion

        #region EventListenerEntry class

        /// <summary>
        /// One registered callback, plus the owner used to find it again on unsubscribe.
        /// </summary>
        public class EventListenerEntry {
            private object _owner;
            private EventDelegate _eventDelegate;
            public EventListenerEntry(object owner, EventDelegate eventDelegate) {
                _owner = owner;
                _eventDelegate = eventDelegate;
            }
            public object Owner {
                get { return _owner; }
            }
            public EventDelegate CallBack {
                get { return _eventDelegate; }
            }
        }

        #endregion

        #region EventSubscribeUnsubscribeItem class

        /// <summary>
        /// A pending subscribe or unsubscribe request; the two-argument constructor builds an
        /// unsubscribe request with no delegate.
        /// </summary>
        public class EventSubscribeUnsubscribeItem {
            private EventID _eventID;
            private object _owner;
            private EventDelegate _eventDelegate;

            public EventSubscribeUnsubscribeItem(EventID eventID, object owner, EventDelegate eventDelegate) {
                _eventID = eventID;
                _owner = owner;
                _eventDelegate = eventDelegate;
            }
            public EventSubscribeUnsubscribeItem(EventID eventID, object owner) {
                _eventID = eventID;
                _owner = owner;
                _eventDelegate = null;
            }

            /// <summary>
            /// Matches by owner reference only. The caller has already picked the event's list, so
            /// this removes all of that owner's entries for that event.
            /// </summary>
            public bool RemovePredicate(EventListenerEntry item) {
                return _owner == item.Owner;
            }

            public EventID ID {
                get { return _eventID; }
            }
            public object Owner {
                get { return _owner; }
            }
            public EventDelegate CallBack {
                get { return _eventDelegate; }
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// The body is empty, so queued events and listeners stay in place after disposal.
        /// </summary>
        public void Dispose() {
            ;
        }

        #endregion
    }

    #region	EventIDs

    /// <summary>
    /// The EventIDAttribute is an attribute that will help us determine where a class defines EventIDs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class EventIDAttribute : Attribute {}

    /// <summary>
    /// An EventID object we'll use as an identifier when posting and subscribing to events.
    /// </summary>
    public class EventID {
        private string _name;
        private int _id;

        public EventID(int id, string name) {
            _id = id;
            _name = name;
        }

        public override int GetHashCode() {
            return _id;
        }

        /// <summary>
        /// Two EventIDs are equal when their numbers match, whatever their names. GetHashCode
        /// returns the same number, which keeps dictionary lookups consistent with this.
        /// </summary>
        public override bool Equals(object obj) {
            EventID eventID = obj as EventID;
            if (eventID != null) {
                return (eventID.ID == _id);
            }
            // Reached for null or a non-EventID argument, where reference equality gives false.
            return base.Equals(obj);
        }

        public int ID {
            get { return _id; }
        }

        public string Name {
            get { return _name; }
        }
    }

    /// <summary>
    /// Marked so that EventInitialiser assigns ErrorInvalidEventID; the field is null until
    /// EventComponent's static constructor has run.
    /// </summary>
    [EventID]
    public class BaseEventIDs {
        public static EventID ErrorInvalidEventID;
    }

    /// <summary>
    /// Two-way lookup filled by EventInitialiser. Add throws on a duplicate number or name, and
    /// because the by-number entry is added first, a name clash leaves that entry in place. Lookups
    /// return null for unknown keys.
    /// </summary>
    public static class EventIDCache {
        private static Dictionary<int, EventID> _eventIDsByID = new Dictionary<int, EventID>();
        private static Dictionary<string, EventID> _eventIDsByName = new Dictionary<string, EventID>();

        public static void AddEventToCache(EventID eventID) {
            lock (_eventIDsByID) {
                _eventIDsByID.Add(eventID.ID, eventID);
            }
            lock (_eventIDsByName) {
                _eventIDsByName.Add(eventID.Name, eventID);
            }
        }

        public static EventID GetEventIdbyID(int id) {
            EventID eventID;
            _eventIDsByID.TryGetValue(id, out eventID);
            return eventID;
        }

        public static EventID GetEventIDByName(string name) {
            EventID eventID;
            _eventIDsByName.TryGetValue(name, out eventID);
            return eventID;
        }
    }

    /// <summary>
    /// Numbers come from a counter that starts at 1 and follows assembly, type and field
    /// enumeration order. A number therefore depends on that order, while a name such as
    /// &lt;namespace&gt;.BaseEventIDs.ErrorInvalidEventID does not.
    /// </summary>
    public class EventInitialiser {
        private static int _id;

        public static void Init() {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                // GetTypes throws if an assembly has types that cannot be loaded; the types that
                // did load are still scanned.
                System.Type[] types;
                try {
                    types = assembly.GetTypes();
                } catch (System.Reflection.ReflectionTypeLoadException e) {
                    types = e.Types;
                }
                foreach (var type in types) {
                    if (type != null && IsEventClass(type)) {
                        // GetFields returns public fields, and SetValue with a null target only
                        // works on static ones, so every matching field must be static.
                        foreach (System.Reflection.FieldInfo field in type.GetFields()) {
                            if (field.FieldType == typeof (EventID)) {
                                var eventID = new EventID(Interlocked.Increment(ref _id), string.Format("{0}.{1}", field.ReflectedType.FullName, field.Name));
                                field.SetValue(null, eventID);
                                EventIDCache.AddEventToCache(eventID);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The attribute is looked up with inherit set to true, so a class deriving from a marked
        /// class is also treated as an event class.
        /// </summary>
        private static bool IsEventClass(System.Type type) {
            object[] attributes = type.GetCustomAttributes(typeof(EventIDAttribute), true);
            if ((attributes != null) && (attributes.Length > 0)) {
                return true;
            }
            return false;
        }
    }

    #endregion	//EventIDs
}
#pragma warning restore 420
