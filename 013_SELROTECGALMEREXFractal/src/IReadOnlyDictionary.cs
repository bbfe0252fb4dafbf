using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal {
  /// <summary>
  /// Defined here because the framework in use has no read-only dictionary interface; Keys and
  /// Values expose the Dictionary collection types directly.
  /// </summary>
  public interface IReadOnlyDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>> {
    Dictionary<TKey, TValue>.KeyCollection Keys { get; }
    Dictionary<TKey, TValue>.ValueCollection Values { get; }
    int Count { get; }
    bool TryGetValue(TKey key, out TValue value);
    TValue this[TKey key] { get; }
    bool ContainsKey(TKey key);
  }
}
