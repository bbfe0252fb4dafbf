using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal {
  /// <summary>
  /// Defined because an older framework had no read-only dictionary interface; Keys and Values
  /// expose the Dictionary collection types directly. Renamed so that callers get the framework's
  /// System.Collections.Generic.IReadOnlyDictionary, which now stands under the same name.
  /// </summary>
  public interface IDictionaryReadOnlyView<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>> {
    Dictionary<TKey, TValue>.KeyCollection Keys { get; }
    Dictionary<TKey, TValue>.ValueCollection Values { get; }
    int Count { get; }
    bool TryGetValue(TKey key, out TValue value);
    TValue this[TKey key] { get; }
    bool ContainsKey(TKey key);
  }
}
