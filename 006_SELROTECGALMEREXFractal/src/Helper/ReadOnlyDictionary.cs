using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Helper
{
  /// <summary>
  /// This exposes an easy to use read-only interface for a Dictionary
  /// </summary>
  public class ReadOnlyDictionary<TKey, TValue>
      : Dictionary<TKey, TValue>, IDictionaryReadOnlyView<TKey, TValue>
  {
    #region Implementation of IReadOnlyDictionary

    /// <summary>
    /// Only the interface view is read-only; through the class type, Add, Remove and the indexer
    /// still write.
    /// </summary>
    Dictionary<TKey, TValue>.KeyCollection IDictionaryReadOnlyView<TKey, TValue>.Keys
    {
      get { return Keys; }
    }

    /// <summary>
    /// Both views return the dictionary's live collections, so later changes show through them.
    /// </summary>
    Dictionary<TKey, TValue>.ValueCollection IDictionaryReadOnlyView<TKey, TValue>.Values
    {
      get { return Values; }
    }

    #endregion Implementation of IReadOnlyDictionary

    /// <summary>
    /// Super cool helper.
    /// </summary>
    /// <param name="capacity">number of elements to pre-allocate.</param>
    public ReadOnlyDictionary(int capacity) : base(capacity) { }

    /// <summary>
    /// Super cool helper.
    /// </summary>
    /// <param name="dictionary">Dictionary to copy.</param>
    public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }
  }
}
