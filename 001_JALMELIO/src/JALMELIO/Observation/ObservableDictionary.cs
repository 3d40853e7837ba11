using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace JALMELIO.Observation
{
    /// <summary>
    /// Observable dictionary. Key observers get (old value, new value) for every write or removal of
    /// their key, at once; a removed key reports default as new value. Diff observers get the
    /// changed keys with their previous values, and plain observers a change callback: both once
    /// per edit, or once per transaction when edits happen inside a transaction.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IObservable, ITransactional
    {
        readonly Dictionary<TKey, TValue> backingDictionary;
        readonly SimpleObservable observable = new SimpleObservable();
        readonly SimpleObservable<Dictionary<TKey, TValue>> diffObservable = new SimpleObservable<Dictionary<TKey, TValue>>();
        /// <summary>
        /// Keys changed inside the open transaction, with the value each had before it.
        /// </summary>
        readonly Dictionary<TKey, TValue> pendingDiff;
        readonly Dictionary<TKey, SimpleObservable<TValue, TValue>> keyObservables;

        bool isInTransaction = false;
        int updatedItems = 0;

        public ObservableDictionary()
        {
            backingDictionary = new Dictionary<TKey, TValue>();
            keyObservables = new Dictionary<TKey, SimpleObservable<TValue, TValue>>();
            pendingDiff = new Dictionary<TKey, TValue>();
        }

        public ObservableDictionary(IEqualityComparer<TKey> comparer)
        {
            backingDictionary = new Dictionary<TKey, TValue>(comparer);
            keyObservables = new Dictionary<TKey, SimpleObservable<TValue, TValue>>(comparer);
            pendingDiff = new Dictionary<TKey, TValue>(comparer);
        }

        // OBSERVATION

        public void Observe(ObserverCallback callback)
        {
            observable.Observe(callback);
        }

        public void RemoveObservation(ObserverCallback callback)
        {
            observable.RemoveObservation(callback);
        }

        /// <summary>
        /// Clears the change, diff and key callbacks.
        /// </summary>
        public void ClearObservation()
        {
            observable.ClearObservation();
            diffObservable.ClearObservation();
            keyObservables.Clear();
        }

        /// <summary>
        /// Inside a transaction the change callback is counted and sent once at commit.
        /// </summary>
        public void NotifyObservers()
        {
            if (!isInTransaction)
            {
                observable.NotifyObserversSafe();
            }
            else
            {
                updatedItems++;
            }
        }

        /// <summary>
        /// Diff observers get the changed keys, each with the value it had before the change
        /// (default for a key just added; a removed key keeps its last value). Inside a transaction
        /// the changes are collected and sent once at commit.
        /// </summary>
        public void ObserveDiff(ObserverCallback<Dictionary<TKey, TValue>> callback)
        {
            diffObservable.Observe(callback);
        }

        public void RemoveDiffObservation(ObserverCallback<Dictionary<TKey, TValue>> callback)
        {
            diffObservable.RemoveObservation(callback);
        }

        /// <summary>
        /// Records changed keys with their previous values, sending them at once outside a
        /// transaction. A key changed twice in one transaction keeps its first previous value.
        /// </summary>
        void RecordDiff(IEnumerable<KeyValuePair<TKey, TValue>> previousValues)
        {
            if (isInTransaction)
            {
                foreach (var pair in previousValues)
                {
                    if (!pendingDiff.ContainsKey(pair.Key))
                    {
                        pendingDiff[pair.Key] = pair.Value;
                    }
                }
                return;
            }
            if (diffObservable.Count > 0)
            {
                var diff = new Dictionary<TKey, TValue>();
                foreach (var pair in previousValues)
                {
                    diff[pair.Key] = pair.Value;
                }
                if (diff.Count > 0)
                {
                    diffObservable.NotifyObserversSafe(diff);
                }
            }
        }

        void RecordDiff(TKey key, TValue previousValue)
        {
            RecordDiff(new[] { new KeyValuePair<TKey, TValue>(key, previousValue) });
        }

        /// <summary>
        /// Observes one key: the callback gets the old and the new value whenever that key is
        /// written or removed.
        /// </summary>
        public void ObserveKey(TKey key, ObserverCallback<TValue, TValue> callback)
        {
            SimpleObservable<TValue, TValue> keyObservable;
            if (!keyObservables.TryGetValue(key, out keyObservable))
            {
                keyObservable = new SimpleObservable<TValue, TValue>();
                keyObservables[key] = keyObservable;
            }
            keyObservable.Observe(callback);
        }

        public void RemoveObservationOnKey(TKey key, ObserverCallback<TValue, TValue> callback)
        {
            SimpleObservable<TValue, TValue> keyObservable;
            if (keyObservables.TryGetValue(key, out keyObservable))
            {
                keyObservable.RemoveObservation(callback);
                if (keyObservable.Count == 0)
                {
                    keyObservables.Remove(key);
                }
            }
        }

        public void NotifyKeyObservers(TKey key, TValue oldValue, TValue newValue)
        {
            SimpleObservable<TValue, TValue> keyObservable;
            if (key != null && keyObservables.TryGetValue(key, out keyObservable))
            {
                keyObservable.NotifyObserversSafe(oldValue, newValue);
            }
        }

        // TRANSACTIONS

        public bool BeginTransaction()
        {
            if (!isInTransaction)
            {
                isInTransaction = true;
                updatedItems = 0;
                pendingDiff.Clear();
                return true;
            }
            return false;
        }

        public void CommitTransaction(bool fake = false)
        {
            if (isInTransaction)
            {
                isInTransaction = false;
                var diff = new Dictionary<TKey, TValue>(pendingDiff);
                pendingDiff.Clear();
                if (!fake && diff.Count > 0 && diffObservable.Count > 0)
                {
                    diffObservable.NotifyObserversSafe(diff);
                }
                if (updatedItems > 0 && !fake)
                {
                    NotifyObservers();
                }
                updatedItems = 0;
            }
        }

        // DICTIONARY

        /// <summary>
        /// The dictionary behind this one, for readers that take a plain Dictionary. Writing to it
        /// bypasses every notification.
        /// </summary>
        public Dictionary<TKey, TValue> BackingDictionary()
        {
            return backingDictionary;
        }

        public TValue this[TKey key]
        {
            get { return backingDictionary[key]; }
            set
            {
                TValue oldValue;
                backingDictionary.TryGetValue(key, out oldValue);
                backingDictionary[key] = value;

                NotifyKeyObservers(key, oldValue, value);
                RecordDiff(key, oldValue);
                NotifyObservers();
            }
        }

        public ICollection<TKey> Keys
        {
            get { return backingDictionary.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return backingDictionary.Values; }
        }

        public int Count
        {
            get { return backingDictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TKey key, TValue value)
        {
            backingDictionary.Add(key, value);

            NotifyKeyObservers(key, default(TValue), value);
            RecordDiff(key, default(TValue));
            NotifyObservers();
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool ContainsKey(TKey key)
        {
            return backingDictionary.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>) backingDictionary).Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return backingDictionary.TryGetValue(key, out value);
        }

        public bool Remove(TKey key)
        {
            TValue oldValue;
            if (!backingDictionary.TryGetValue(key, out oldValue))
            {
                return false;
            }
            backingDictionary.Remove(key);

            NotifyKeyObservers(key, oldValue, default(TValue));
            RecordDiff(key, oldValue);
            NotifyObservers();
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            if (!Contains(item))
            {
                return false;
            }
            return Remove(item.Key);
        }

        /// <summary>
        /// Removes every pair the predicate matches, with one diff and one change notification, and
        /// returns the removed pairs.
        /// </summary>
        public List<KeyValuePair<TKey, TValue>> Remove(Func<KeyValuePair<TKey, TValue>, bool> predicate)
        {
            var removed = backingDictionary.Where(predicate).ToList();
            if (removed.Count == 0)
            {
                return removed;
            }
            foreach (var pair in removed)
            {
                backingDictionary.Remove(pair.Key);
            }
            foreach (var pair in removed)
            {
                NotifyKeyObservers(pair.Key, pair.Value, default(TValue));
            }
            RecordDiff(removed);
            NotifyObservers();
            return removed;
        }

        public void Clear()
        {
            var removed = backingDictionary.ToList();
            backingDictionary.Clear();

            foreach (var pair in removed)
            {
                NotifyKeyObservers(pair.Key, pair.Value, default(TValue));
            }
            RecordDiff(removed);
            NotifyObservers();
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>) backingDictionary).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// The backing dictionary's own enumerator, as a Dictionary gives it.
        /// </summary>
        public Dictionary<TKey, TValue>.Enumerator GetEnumerator()
        {
            return backingDictionary.GetEnumerator();
        }

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            return backingDictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return backingDictionary.GetEnumerator();
        }
    }
}
