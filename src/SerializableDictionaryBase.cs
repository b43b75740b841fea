/*
 * Wraps a Dictionary so Unity can serialize it: the live dict is never serialized, and the
 * serialization callbacks copy it to and from the parallel _keys and _values arrays.
 * OnBeforeSerialize flattens the pairs into the arrays, and OnAfterDeserialize rebuilds dict from
 * them and then drops the arrays, so between those calls dict is the only copy of the data. The
 * dict is created lazily. Members that only read treat a null dict as empty, while members that
 * write or hand out Keys or Values create it first.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SerializableDictionaryBase<TKey,TValue> : DrawableDictionary, 
IDictionary<TKey,TValue>, ISerializationCallbackReceiver
{
    /// <summary>
    /// Stays null until the first write, the Keys or Values getter, or a deserialization with both
    /// arrays present, so every member checks it before use.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<TKey,TValue> dict;
    /// <summary>
    /// Hold the pairs only around serialization: index i of _keys pairs with index i of _values,
    /// and both are null again after OnAfterDeserialize.
    /// </summary>
    [SerializeField]
    private TKey[] _keys;
    [SerializeField]
    private TValue[] _values;

    #region IDictionary<TKey,TValue> implementation

    public int Count {
        get {return (dict != null) ? dict.Count : 0; }
    }

    public void Add (TKey key, TValue value)
    {
        if (dict == null) 
        {
            dict = new Dictionary<TKey,TValue>();
        }
        dict.Add(key,value);
    }

    public bool ContainsKey (TKey key)
    {
        if (dict == null)
        {
            return false;
        }
        else
        {
            return dict.ContainsKey(key);
        }
    }

    public ICollection<TKey> Keys {
        get {
            // Creating the dictionary here lets the getter return Dictionary's live key view, so
            // keys added later through this object show up in the collection already handed out.
            if (dict == null) { dict = new Dictionary<TKey, TValue>(); }
            return dict.Keys;
        }
    }

    public bool Remove (TKey key)
    {
        if (dict == null)
        {
            return false;
        }
        else
        {
            return dict.Remove(key);
        }
    }

    public bool TryGetValue (TKey key, out TValue value)
    {
        if (dict == null)
        {
            value = default(TValue);
            return false;
        }
        else
        {
            return dict.TryGetValue(key, out value);
        }
    }

    public ICollection<TValue> Values {
        get {
            if (dict == null)
            {
                dict = new Dictionary<TKey, TValue>();
            }
            return dict.Values;
        }
    }

    public TValue this [TKey key] {
        get {
            if (dict == null)
            {
                // Matches what Dictionary itself throws for a missing key, so an empty object and
                // a missing key look the same to callers.
                throw new KeyNotFoundException();
            }
            return dict[key];
        }
        set {
            if (dict == null)
            {
                dict = new Dictionary<TKey, TValue>();
            }
            dict[key] = value;
        }
    }

    #endregion

    #region ICollection<KeyValuePair<TKey,TValue>> implementation

    public void Clear ()
    {
        if (dict != null)
        {
            dict.Clear();
        }
    }

    void System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey,TValue>>.Add (System.Collections.Generic.KeyValuePair<TKey,TValue> item)
    {
        if (dict == null)
        {
            dict = new Dictionary<TKey, TValue>();
        }
        ((ICollection<KeyValuePair<TKey, TValue>>)dict).Add(item);
    }

    bool System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey,TValue>>.Contains (System.Collections.Generic.KeyValuePair<TKey,TValue> item)
    {
        if (dict == null) { return false; }
        return ((ICollection<KeyValuePair<TKey, TValue>>)dict).Contains(item);
    }

    void System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey,TValue>>.CopyTo (System.Collections.Generic.KeyValuePair<TKey,TValue>[] array, int arrayIndex)
    {
        if (dict == null) { return; }
        ((ICollection<KeyValuePair<TKey, TValue>>)dict).CopyTo(array, arrayIndex);
    }

    bool System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey,TValue>>.Remove (System.Collections.Generic.KeyValuePair<TKey,TValue> item)
    {
        if (dict == null) { return false; }
        return ((ICollection<KeyValuePair<TKey, TValue>>)dict).Remove(item);
    }

    bool System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey,TValue>>.IsReadOnly {
        get {
            return false;
        }
    }

    #endregion

    #region IEnumerable implementation

    public Dictionary<TKey,TValue>.Enumerator GetEnumerator ()
    {
        // With no dictionary yet, it returns the struct enumerator of a throwaway empty
        // dictionary, because this public signature can only return a Dictionary enumerator.
        if (dict == null) { return new Dictionary<TKey, TValue>().GetEnumerator(); }
        return (dict.GetEnumerator());
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
    {
        if (dict == null) { return System.Linq.Enumerable.Empty<KeyValuePair<TKey, TValue>>().GetEnumerator(); }
        return (dict.GetEnumerator());
    }

    System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<TKey,TValue>> System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<TKey,TValue>>.GetEnumerator ()
    {
        if (dict == null) { return System.Linq.Enumerable.Empty<KeyValuePair<TKey, TValue>>().GetEnumerator(); }
        return ((IEnumerator<KeyValuePair<TKey, TValue>>)dict.GetEnumerator());
    }

    #endregion

    #region ISerializationCallbackReceiver implementation

    void UnityEngine.ISerializationCallbackReceiver.OnAfterDeserialize ()
    {
        if (_keys != null && _values != null) 
        {
            // The new dictionary is sized to the key count. An existing one is cleared so entries
            // from before the reload don't survive.
            if (dict == null) { dict = new Dictionary<TKey, TValue>(_keys.Length); }
            else { dict.Clear(); }

            for (int i = 0; i < _keys.Length; i++)
            {
                // Arrays of unequal length are tolerated: keys past the end of _values get
                // default(TValue), and extra values are ignored. Assigning through the indexer
                // means a repeated key keeps its last value; keys [a, b, a] with values [1, 2, 3]
                // give a=3, b=2.
                if (i < _values.Length)
                {
                    dict[_keys[i]] = _values[i];
                }
                else
                {
                    dict[_keys[i]] = default(TValue);
                }
            }
        }

        // When either array was null, dict is left as it was. In every case the arrays are
        // released, so the dictionary becomes the only copy.
        _keys = null;
        _values = null;
    }

    void UnityEngine.ISerializationCallbackReceiver.OnBeforeSerialize ()
    {
        int len = (dict != null) ? dict.Count : 0;
        
        // An empty or never-created dictionary is written as null arrays rather than empty ones,
        // and OnAfterDeserialize skips null arrays.
        if (len == 0) 
        {
            _keys = null;
            _values = null;
        }
        else
        {
            _keys = new TKey[len];
            _values = new TValue[len];
            int i = 0;
            // Both arrays are filled in one enumeration so each key stays at the same index as its
            // value, in Dictionary's enumeration order.
            foreach (KeyValuePair<TKey, TValue> pair in ((Dictionary<TKey, TValue>)dict))
            {
                _keys[i] = pair.Key;
                _values[i] = pair.Value;
                i++;
            }
        }
    }

    #endregion
}
