/*
 * Provides callback-based change notification. SimpleObservable and its one- and two-argument
 * generic forms keep a set of delegates and invoke a snapshot of it, either letting exceptions
 * escape or logging them. ObservableList wraps a List and, on each mutation, first sends added and
 * removed items to diff observers and then a plain change notification. ObservableObject notifies
 * only when a new value differs from the old one. Between BeginTransaction and CommitTransaction
 * both hold back plain notifications and send at most one at commit, or none when commit is faked.
 * ObserverController starts and stops a list of IObserver instances together.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using Debug = JALMELIO.Utility.Logging;

namespace JALMELIO.Observation {
    /// <summary>
    /// Simple observable list.  
    /// Supports diff callbacks for easy network sync of array states.
    /// </summary>
    public class ObservableList<TValue> : IEnumerable, IObservable, ITransactional, IList<TValue> {

        /// <summary>
        /// Holds the actual items; IList reads go straight here, and only the mutating members add
        /// notifications.
        /// </summary>
        readonly List<TValue> backingList = new List<TValue>();
        /// <summary>
        /// Plain change observers; their calls are held back while a transaction is open.
        /// </summary>
        readonly SimpleObservable observable = new SimpleObservable();
        /// <summary>
        /// Diff observers get the added and removed items of each mutation immediately, even inside
        /// a transaction.
        /// </summary>
        readonly SimpleObservable<IEnumerable<TValue>,IEnumerable<TValue>> diffObservable = new SimpleObservable<IEnumerable<TValue>,IEnumerable<TValue>>();
        bool isInTransaction = false;
        /// <summary>
        /// Counts plain notifications suppressed in the current transaction; CommitTransaction
        /// notifies only when it is above zero.
        /// </summary>
        int updatedItems = 0;

        // IEnumerable<TValue>
        IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator() => 
            backingList.GetEnumerator();

        /// <summary>
        /// Construct an objects
        /// </summary>
        public ObservableList()
        {

        }

        /// <summary>
        /// Adds a callback. NO dupes
        /// </summary>
        public void Observe(ObserverCallback callback)
        {
            // The underlying HashSet ignores a callback already registered, so adding the same
            // delegate twice still calls it once per notification.
            observable.Observe(callback);
        }

        /// <summary>
        /// Remove a callback. 
        /// </summary>
        public void RemoveObservation(ObserverCallback callback)
        {
            observable.RemoveObservation(callback);
        }

        /// <summary>
        /// Notify all callbacks
        /// </summary>
        public void NotifyObservers()
        {
            // Inside a transaction the call is only counted. Example: three Adds in one
            // transaction leave updatedItems at 3 and produce a single notification at commit.
            if (!isInTransaction)
            {
                // Uses the safe variant, so an exception in one observer is logged and the others
                // are still called.
                observable.NotifyObserversSafe();
            }
            else
            {
                updatedItems++;
            }
        }

        /// <summary>
        /// Clears both the plain and the diff observers.
        /// </summary>
        public void ClearObservation()
        {
            observable.ClearObservation();
            diffObservable.ClearObservation();
        }

        /// <summary>
        /// Register a diff observation callback
        /// </summary>
        public void ObserveDiff(ObserverCallback<IEnumerable<TValue>, IEnumerable<TValue>> callback)
        {
            diffObservable.Observe(callback);
        }

        /// <summary>
        /// Register a diff observation callback
        /// </summary>
        public void RemoveDiffObservation(ObserverCallback<IEnumerable<TValue>, IEnumerable<TValue>> callback)
        {
            diffObservable.RemoveObservation(callback);
        }

        public void NotifyDiffObservers(IEnumerable<TValue> added, IEnumerable<TValue> removed)
        {
            // Skips the call when no diff observer is registered; the callers still build their
            // added and removed lists first.
            if (diffObservable.Count > 0)
            {
                diffObservable.NotifyObserversSafe(added, removed);
            }
        }

        public bool BeginTransaction()
        {
            // Returns false if a transaction is already open and leaves the count untouched; a
            // CommitTransaction from any caller then closes it.
            if (!isInTransaction)
            {
                isInTransaction = true;
                updatedItems = 0;
                return true;
            }
            else
            {
                return false;
            }
        }

        public void CommitTransaction(bool fake = false)
        {
            // Does nothing when no transaction is open.
            if (isInTransaction)
            {
                // Cleared before NotifyObservers so that call is delivered instead of being
                // counted again.
                isInTransaction = false;
                // With fake set, changes suppressed during the transaction are dropped without any
                // notification.
                if (updatedItems > 0 && !fake)
                {
                    NotifyObservers();
                }
            }
        }

        public bool IsReadOnly { get { return false; } }
        public bool IsFixedSize { get { return false; } }
        public bool IsSynchronized { get { return false; } }
        public int Count { get { return backingList.Count; } }
        public bool Contains(TValue item) => backingList.Contains(item);
        public int IndexOf(TValue item) => backingList.IndexOf(item);
        public void CopyTo(TValue[] array, int index) => backingList.CopyTo(array, index);
        public IEnumerator GetEnumerator() => backingList.GetEnumerator();
        
        public TValue this[int index] {
            get { return backingList[index]; }
            set {
                // Reports the new item as added and the old one as removed, even when both are
                // equal; an invalid index throws while reading the old item, before the list
                // changes.
                var added = new List<TValue> { value };
                var removed = new List<TValue> { backingList[index] };

                backingList[index] = value;
                
                NotifyDiffObservers(added, removed);
                NotifyObservers();
            }
        }

        public void Add(TValue obj) {
            var added = new List<TValue> { obj };
            var removed = new List<TValue> { };

            backingList.Add(obj);
            
            NotifyDiffObservers(added, removed);
            NotifyObservers();
        }

        public void AddRange(IEnumerable<TValue> collection) {
            // The caller's sequence itself is passed to diff observers as the added items, so each
            // observer that reads it enumerates that sequence again.
            var added = collection;
            var removed = new List<TValue> { };

            backingList.AddRange(collection);
            
            NotifyDiffObservers(added, removed);
            NotifyObservers();
        }

        public void Clear() {
            var added = new List<TValue> { };
            // Copies the items before clearing so observers receive everything removed; clearing
            // an empty list still sends empty diffs and a plain notification.
            var removed = new List<TValue>(this);

            backingList.Clear();
            
            NotifyDiffObservers(added, removed);
            NotifyObservers();
        }

        public void Insert(int index, TValue item)
        {
            var added = new List<TValue> { item };
            var removed = new List<TValue> { };

            backingList.Insert(index, item);
            
            NotifyDiffObservers(added, removed);
            NotifyObservers();
        }

        public void InsertRange(int index, IEnumerable<TValue> collection) {
            // As in AddRange, the caller's sequence is reported as added.
            var added = collection;
            var removed = new List<TValue> { };

            backingList.InsertRange(index, collection);

            NotifyDiffObservers(added, removed);
            NotifyObservers();
        }

        public bool Remove(TValue item)
        {
            var added = new List<TValue> { };
            // The item is reported as removed only when Remove returns true; if it was not
            // present, observers are not notified.
            var removed = new List<TValue> { item };

            var success = backingList.Remove(item);
            
            if (success)
            {
                NotifyDiffObservers(added, removed);
                NotifyObservers();
            }
            return success;
        }

        public void RemoveAt(int index)
        {
            var added = new List<TValue> { };
            // Captures the item before removal; an invalid index throws here before the list
            // changes or anyone is notified.
            var removed = new List<TValue> { backingList[index] };

            backingList.RemoveAt(index);
            
            NotifyDiffObservers(added, removed);
            NotifyObservers();
        }
        
        public void RemoveRange(int index, int count) {
            var added = new List<TValue> { };
            // GetRange copies the affected items before RemoveRange deletes them; a range outside
            // the list throws before any change.
            var removed = backingList.GetRange(index, count);

            backingList.RemoveRange(index, count);

            NotifyDiffObservers(added, removed);
            NotifyObservers();
        }
    }

    /// <summary>
    /// Simple observable object.  
    /// Should be used only for non-IList based data.  Non-list types which are basic structures with multiple properties, etc.
    /// Only notifies when the actual value changes.  So, multiple sets of the value are ignored.
    /// </summary>
    public class ObservableObject<T> : IObservable, ITransactional
    {
        T _val;
        bool isInTransaction = false;
        /// <summary>
        /// Set on each accepted change and cleared by NotifyObservers or a commit, so a commit
        /// notifies only if the value changed inside the transaction.
        /// </summary>
        bool hasChanged = false;
        SimpleObservable observable = new SimpleObservable();

        public T val
        {
            get
            {
                return _val;
            }
            set
            {
                // A change is a move from null to non-null, or any value the current one's Equals
                // rejects, null included; null over null and equal values are ignored. Example:
                // setting 5 twice notifies once.
                if ((_val == null && value != null) || (_val != null && !_val.Equals(value)))
                {
                    _val = value;
                    hasChanged = true;

                    // Outside a transaction observers run immediately, inside the setter call.
                    if(!isInTransaction)
                    {
                        NotifyObservers();
                    }

                }
            }
        }


        public bool BeginTransaction()
        {
            if(!isInTransaction)
            {
                isInTransaction = true;
                return true;
            }
            else
            {
                // Returns false when a transaction is already open.
                return false;
            }
        }

        public void CommitTransaction(bool fake = false)
        {
            if(isInTransaction)
            {
                isInTransaction = false;
                // Several changes made in one transaction produce a single notification at commit.
                if(hasChanged)
                {
                    // With fake set, the pending change is cleared without notifying.
                    if(!fake)
                        NotifyObservers();
                    hasChanged = false;
                }
            }
        }

        /// <summary>
        /// Adds a callback. NO dupes
        /// </summary>
        public void Observe(ObserverCallback callback)
        {
            observable.Observe(callback);
        }

        /// <summary>
        /// Remove a callback. 
        /// </summary>
        public void RemoveObservation(ObserverCallback callback)
        {
            observable.RemoveObservation(callback);
        }

        public void ClearObservation()
        {
            observable.ClearObservation();
        }

        /// <summary>
        /// Notify all callbacks
        /// </summary>
        public void NotifyObservers()
        {
            // Uses the variant without exception handling, so an observer exception reaches the
            // setter or CommitTransaction caller and hasChanged stays set.
            observable.NotifyObservers();
            hasChanged = false;
        }
    }


    /// <summary>
    /// Helper to start and stop a list of observers
    /// </summary>
    public class ObserverController
    {
        /// <summary>
        /// Set by StartObservation or StartLateObservation and not cleared by StopObservation;
        /// AddObserver reads it to decide whether to start a new observer.
        /// </summary>
        bool started = false;
        readonly List<IObserver> observers = new List<IObserver>();

        public void StartObservation()
        {
            started = true;
            foreach(var observer in observers)
            {
                observer.StartObservation();
            }
        }

        public void StartLateObservation()
        {
            // Also marks the controller as started, so observers added afterwards are started by
            // AddObserver.
            if (!started)
                started = true;

            foreach (var observer in observers)
            {
                observer.StartLateObservation();
            }
        }

        public void StopObservation()
        {
            // Stops observers only if a start method has run; otherwise nothing happens.
            if (started)
            {
                foreach (var observer in observers)
                {
                    observer.StopObservation();
                }
            }
        }

        /// <summary>
        /// Add an observer context to the controller.  This is optional. 
        /// Adding an observer automatically starts it if the controller has been started.
        /// </summary>
        public void AddObserver(IObserver observer)
        {
            observers.Add(observer);
            // Observers added after a start get StartObservation, never StartLateObservation.
            if (started)
                observer.StartObservation();
        }
    }

    /// <summary>
    /// Simple generic callback notification system
    /// </summary>
    public class SimpleObservable : IObservable
    {
        /// <summary>
        /// A set, so registration order is not kept and the order of notification is not defined.
        /// </summary>
        readonly HashSet<ObserverCallback> callbacks = new HashSet<ObserverCallback>();
        /// <summary>
        /// Reusable snapshot buffer shared by both notify methods, filled again on each
        /// notification.
        /// </summary>
        List<ObserverCallback> enumerableCallbacks = new List<ObserverCallback>();


        /// <summary>
        /// Construct an observable object
        /// </summary>
        public SimpleObservable()
        {
        }

        /// <summary>
        /// Register an observer
        /// </summary>
        public void Observe(ObserverCallback callback)
        {
            callbacks.Add(callback);
        }

        /// <summary>
        /// Remove an obsevation of a specific function
        /// </summary>
        public void RemoveObservation(ObserverCallback callback)
        {
            callbacks.Remove(callback);
        }

        /// <summary>
        /// Clear all observations
        /// </summary>
        public void ClearObservation()
        {
            callbacks.Clear();
        }

        public void NotifyObservers()
        {
            if (callbacks.Count > 0)
            {
                // Snapshots the set before calling, so callbacks may add or remove observations
                // during notification; such changes take effect from the next notification.
                enumerableCallbacks.Clear();
                enumerableCallbacks.AddRange(callbacks);
                foreach (var kvp in enumerableCallbacks)
                {
                    // An exception here ends the loop and reaches the caller; the remaining
                    // callbacks of this round are not called.
                    kvp();
                }
            }
        }

        public void NotifyObserversSafe()
        {
            if (callbacks.Count > 0)
            {
                enumerableCallbacks.Clear();
                enumerableCallbacks.AddRange(callbacks);
                foreach (var kvp in enumerableCallbacks)
                {
                    // A null delegate is logged and skipped instead of being invoked.
                    if (kvp == null)
                    {
                        Debug.LogError("Attempted to call null observer callback");
                    }
                    else
                    {
                        try
                        {
                            kvp();
                        }
                        catch (Exception e)
                        {
                            // Logs and continues, so one failing callback does not stop the
                            // others.
                            Debug.LogException(e, "Error calling observer callback {0}\n{1}", e.Message, e.StackTrace);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Simple count of all observers
        /// </summary>
        public int Count
        {
            get
            {
                return callbacks.Count;
            }
        }
    }


    /// <summary>
    /// Simple generic callback notification system
    /// </summary>
    public class SimpleObservable<TFirst>
    {
        /// <summary>
        /// Same design as the non-generic SimpleObservable, with one argument passed to each
        /// callback.
        /// </summary>
        readonly HashSet<ObserverCallback<TFirst>> callbacks = new HashSet<ObserverCallback<TFirst>>();
        List<ObserverCallback<TFirst>> enumerableCallbacks = new List<ObserverCallback<TFirst>>();


        /// <summary>
        /// Construct an observable object
        /// </summary>
        public SimpleObservable()
        {

        }

        /// <summary>
        /// Register an observer
        /// </summary>
        public void Observe(ObserverCallback<TFirst> callback)
        {
            callbacks.Add(callback);
        }

        /// <summary>
        /// Remove an obsevation of a specific function
        /// </summary>
        public void RemoveObservation(ObserverCallback<TFirst> callback)
        {
            callbacks.Remove(callback);
        }

        /// <summary>
        /// Clear all observations
        /// </summary>
        public void ClearObservation()
        {
            callbacks.Clear();
        }

        public void NotifyObservers(TFirst first)
        {
            if (callbacks.Count > 0)
            {
                enumerableCallbacks.Clear();
                enumerableCallbacks.AddRange(callbacks);
                foreach (var kvp in enumerableCallbacks)
                {
                    kvp(first);
                }
            }
        }

        public void NotifyObserversSafe(TFirst first)
        {
            if (callbacks.Count > 0)
            {
                enumerableCallbacks.Clear();
                enumerableCallbacks.AddRange(callbacks);
                foreach (var kvp in enumerableCallbacks)
                {
                    if (kvp == null)
                    {
                        Debug.LogError("Attempted to call null observer callback");
                    }
                    else
                    {
                        try
                        {
                            kvp(first);
                        }
                        catch (Exception e)
                        {
                            // The {2} placeholder puts the argument into the log message.
                            Debug.LogException(e, "Error calling observer callback (first:{2}) {0}\n{1}", e.Message, e.StackTrace, first);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only if this exact delegate is registered, using the set's delegate equality.
        /// </summary>
        public bool HasObserver(ObserverCallback<TFirst> callback)
        {
            return callbacks.Contains(callback);
        }


        /// <summary>
        /// Simple count of all observers
        /// </summary>
        public int Count
        {
            get
            {
                return callbacks.Count;
            }
        }
    }

    /// <summary>
    /// Simple generic callback notification system
    /// </summary>
    public class SimpleObservable<TFirst, TSecond>
    {
        /// <summary>
        /// Two-argument variant; ObservableList uses it to pass added and removed items.
        /// </summary>
        readonly HashSet<ObserverCallback<TFirst, TSecond>> callbacks = new HashSet<ObserverCallback<TFirst, TSecond>>();
        List<ObserverCallback<TFirst, TSecond>> enumerableCallbacks = new List<ObserverCallback<TFirst, TSecond>>();


        /// <summary>
        /// Construct an observable object
        /// </summary>
        public SimpleObservable()
        {

        }

        /// <summary>
        /// Register an observer
        /// </summary>
        public void Observe(ObserverCallback<TFirst, TSecond> callback)
        {
            callbacks.Add(callback);
        }

        /// <summary>
        /// Remove an obsevation of a specific function
        /// </summary>
        public void RemoveObservation(ObserverCallback<TFirst, TSecond> callback)
        {
            callbacks.Remove(callback);
        }

        /// <summary>
        /// Clear all observations
        /// </summary>
        public void ClearObservation()
        {
            callbacks.Clear();
        }

        public void NotifyObservers(TFirst first, TSecond second)
        {
            if (callbacks.Count > 0)
            {
                enumerableCallbacks.Clear();
                enumerableCallbacks.AddRange(callbacks);
                foreach (var kvp in enumerableCallbacks)
                {
                    kvp(first, second);
                }
            }
        }

        public void NotifyObserversSafe(TFirst first, TSecond second)
        {
            if (callbacks.Count > 0)
            {
                enumerableCallbacks.Clear();
                enumerableCallbacks.AddRange(callbacks);
                foreach (var kvp in enumerableCallbacks)
                {
                    if (kvp == null)
                    {
                        Debug.LogError("Attempted to call null observer callback");
                    }
                    else
                    {
                        try
                        {
                            kvp(first, second);
                        }
                        catch (Exception e)
                        {
                            // The {2} and {3} placeholders put both arguments into the log
                            // message.
                            Debug.LogException(e, "Error calling observer callback (first:{2}, second:{3}) {0}\n{1}", e.Message, e.StackTrace, first, second);
                        }
                    }
                }
            }
        }

        public bool HasObserver(ObserverCallback<TFirst, TSecond> callback)
        {
            return callbacks.Contains(callback);
        }


        /// <summary>
        /// Simple count of all observers
        /// </summary>
        public int Count
        {
            get
            {
                return callbacks.Count;
            }
        }
    }

}
