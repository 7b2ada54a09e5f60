/*
 * A string-keyed dictionary that also keeps key order, newest first, and can cap its length.
 * innerHash holds the values, and innerHistory holds the keys with index 0 as the most recent. Add
 * moves an existing key to the front and, once the history's Count reaches its ArrayList Capacity,
 * drops the oldest key through RemoveAt. Count, Keys, Values, CopyTo and enumeration read
 * innerHash only, while IndexOf, the int indexer and History go through innerHistory.
 * WAPHistoryEnumerator wraps the hash enumerator so that Key comes back typed as string.
 */
using System; 
using System.Collections;

namespace BridaNia.HubEdition.RuntimePlatform {
  [Serializable()]
  public class WAPHistory : IDictionary, ICloneable {
    // The hashtable
    protected Hashtable innerHash;
    // Maintains history
    protected ArrayList innerHistory;
    #region Constructors

    // Constructors

    public WAPHistory() {
      innerHistory = new ArrayList();
      innerHash = new Hashtable();
    }

    public WAPHistory(WAPHistory original) {
      // The copy keeps the original's Capacity, and so its size limit.
      innerHistory = new ArrayList(original.innerHistory.Capacity);
      innerHistory.AddRange(original.innerHistory);
      // Both collections are new objects, so later adds or removes on either instance leave the
      // other unchanged.
      innerHash = new Hashtable(original.innerHash);
    }

    public WAPHistory(System.Collections.IDictionary dictionary) {
      innerHistory = new ArrayList();
      // The history starts empty even though the hash has entries. Those keys are invisible to
      // IndexOf, the int indexer and History until they are added again with Add.
      innerHash = new Hashtable(dictionary);
    }

    public WAPHistory(int capacity) {
      // Capacity is capacity+1 because Add evicts when Count reaches Capacity. For example,
      // WAPHistory(3) gives Capacity 4: the fourth Add reaches Count 4 and drops the oldest key,
      // leaving 3.
      this.innerHistory = new ArrayList(capacity + 1);
      this.innerHash = new Hashtable(capacity + 1);
    }

    public WAPHistory(IDictionary dictionary, float loadFactor) {
      innerHistory = new ArrayList();
      innerHash = new Hashtable(dictionary, loadFactor);
    }

    /// <summary>
    /// Hashtable accepts load factors from 0.1 to 1.0, so of int values only 1 is accepted here.
    /// </summary>
    public WAPHistory(int capacity, int loadFactor) {
      this.innerHistory = new ArrayList(capacity + 1);
      this.innerHash = new Hashtable(capacity + 1, loadFactor);
    }

    #endregion

    #region IDictionary

    #region Methods

    public IDictionaryEnumerator GetEnumerator() {
      return new WAPHistoryEnumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }

    /// <summary>
    /// A missing key is a no-op in both collections.
    /// </summary>
    public void Remove(string key) {
      if(key == null)
        throw new ArgumentNullException("key");

      innerHash.Remove(key);
      innerHistory.Remove(key);
    }

    /// <summary>
    /// Add uses this to evict the oldest key; an index outside the history throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void RemoveAt(int index) {
      string key = ((string)innerHistory[index]);
      if(key != null)
        innerHash.Remove(key);
      innerHistory.RemoveAt(index);
    }

    void IDictionary.Remove(object key) {
      if(key == null)
        throw new ArgumentNullException("key");

      this.Remove((string)key);
    }

    public bool Contains(string key) {
      if(key == null)
        throw new ArgumentNullException("key");

      return innerHash.Contains(key);
    }

    bool IDictionary.Contains(object key) {
      if(key == null)
        throw new ArgumentNullException("key");

      return this.Contains((string)key);
    }

    public void Clear() {
      innerHash.Clear();
      innerHistory.Clear();
    }

    /// <summary>
    /// For example, adding A, B, then A again gives the history [A, B]. The value is overwritten,
    /// and the key moves back to index 0.
    /// </summary>
    public void Add(string key, object value) {
      if(key == null)
        throw new ArgumentNullException("key");

      if(value == null)
        throw new ArgumentNullException("value");

      // Remove key so we can insert it at the beginning. The newer keys keep their order.
      if(this.Contains(key)) {
        // Remove old value completely.
        innerHistory.Remove(key);
      }
      // Add key
      innerHistory.Insert(0, key);

      // Add value
      innerHash[key] = value;

      // Remove a key if we are too large.
      if(innerHistory.Count == innerHistory.Capacity)
        this.RemoveAt(innerHistory.Count - 1);
    }

    void IDictionary.Add(object key, object value) {
      if(key == null)
        throw new ArgumentNullException("key");

      if(value == null)
        throw new ArgumentNullException("value");

      this.Add((string)key, value);
    }

    /// <summary>
    /// Gives the key's position in the history, where 0 is newest and -1 means absent.
    /// </summary>
    public int IndexOf(object key) {
      if(key == null)
        throw new ArgumentNullException("key");

      return innerHistory.IndexOf(key);
    }
    #endregion

    #region Properties and Indexers

    public bool IsReadOnly
    {
      get
      {
        return innerHash.IsReadOnly;
      }
    }

    /// <summary>
    /// The setter writes only innerHash, so a key set here does not enter History and does not
    /// count toward the cap, unlike a key set through Add.
    /// </summary>
    public object this[string key] {
      get
      {
        if(key == null)
          throw new ArgumentNullException("key");

        return innerHash[key];
      }
      set
      {
        if(key == null)
          throw new ArgumentNullException("key");

        innerHash[key] = value;
      }
    }

    object IDictionary.this[object key] {
      get
      {
        if(key == null)
          throw new ArgumentNullException("key");

        return this[(string)key];
      }
      set
      {
        if(key == null)
          throw new ArgumentNullException("key");

        this[(string)key] = value;
      }
    }

    /// <summary>
    /// Looks up the key at that history position, then fetches its value from the hash.
    /// </summary>
    public object this[int index] {
      get
      {
        return innerHash[(string)innerHistory[index]];
      }
      set
      {
        innerHash[(string)innerHistory[index]] = value;
      }
    }

    /// <summary>
    /// Keys and Values follow hash order, not history order.
    /// </summary>
    public ICollection Values
    {
      get
      {
        return innerHash.Values;
      }
    }

    public ICollection Keys
    {
      get
      {
        return innerHash.Keys;
      }
    }

    /// <summary>
    /// Returns the inner list itself, so changes made through it bypass innerHash.
    /// </summary>
    public IList History
    {
      get
      {
        return innerHistory;
      }
    }

    public bool IsFixedSize
    {
      get
      {
        return innerHash.IsFixedSize;
      }
    }

    #endregion

    #endregion

    #region ICollection

    #region Methods

    public void CopyTo(Array array, int index) {
      innerHash.CopyTo(array, index);
    }
    #endregion

    #region Properties and Indexers

    public bool IsSynchronized {
      get
      {
        return innerHash.IsSynchronized;
      }
    }

    /// <summary>
    /// Counts hash entries, which can differ from History.Count for keys set through the indexer or
    /// the dictionary constructor.
    /// </summary>
    public int Count
    {
      get
      {
        return innerHash.Count;
      }
    }

    public object SyncRoot
    {
      get
      {
        return innerHash.SyncRoot;
      }
    }

    #endregion

    #endregion

    #region ICloneable

    #region Methods

    /// <summary>
    /// Replaces the new instance's empty collections with clones of this instance's collections.
    /// </summary>
    public WAPHistory Clone() {
      WAPHistory ret = new WAPHistory();
      ret.innerHash = (Hashtable)this.innerHash.Clone();
      ret.innerHistory = (ArrayList)this.innerHistory.Clone();
      return ret;
    }

    object ICloneable.Clone() {
      return Clone();
    }

    #endregion

    #endregion

    #region Methods

    public bool ContainsKey(string key) {
      return innerHash.ContainsKey(key);
    }

    public bool ContainsValue(object value) {
      return innerHash.ContainsValue(value);
    }
    #endregion

    #region Static Methods

    /// <summary>
    /// The wrappers surround nonSync's own collections, so the result shares all state with
    /// nonSync.
    /// </summary>
    public static WAPHistory Synchronized(WAPHistory nonSync) {
      WAPHistory ret = new WAPHistory();
      ret.innerHash = Hashtable.Synchronized(nonSync.innerHash);
      ret.innerHistory = ArrayList.Synchronized(nonSync.innerHistory);
      return ret;
    }
    #endregion

    #region Properties and Indexers
    internal Hashtable InnerHash
    {
      get
      {
        return innerHash;
      }
    }
    #endregion
  }

  // WAPHistoryEnumerator
  // Custom enumerator, needed to get Key as a string
  // not an object (default IDictionaryEnumerator)
  public class WAPHistoryEnumerator : IDictionaryEnumerator {
    /// <summary>
    /// Enumeration runs over innerHash, so items come in hash order, not history order.
    /// </summary>
    private IDictionaryEnumerator innerEnumerator;

    internal WAPHistoryEnumerator(WAPHistory enumerable) {
      innerEnumerator = enumerable.InnerHash.GetEnumerator();
    }

    /// <summary>
    /// Throws InvalidCastException when a key is not a string, for example a key that came in
    /// through the dictionary constructor.
    /// </summary>
    public string Key
    {
      get
      {
        return (string)innerEnumerator.Key;
      }
    }

    object IDictionaryEnumerator.Key
    {
      get
      {
        return this.Key;
      }
    }

    public object Value
    {
      get
      {
        return innerEnumerator.Value;
      }
    }

    object IDictionaryEnumerator.Value
    {
      get
      {
        return this.Value;
      }
    }

    public DictionaryEntry Entry
    {
      get
      {
        return innerEnumerator.Entry;
      }
    }

    public void Reset() {
      innerEnumerator.Reset();
    }

    public bool MoveNext() {
      return innerEnumerator.MoveNext();
    }

    public object Current
    {
      get
      {
        return innerEnumerator.Current;
      }
    }
  }
}//End BridaNia.HubEdition.RuntimePlatform
