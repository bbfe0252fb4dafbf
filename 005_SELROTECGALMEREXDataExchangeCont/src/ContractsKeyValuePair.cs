/*
 * Holds one key and one value as plain settable properties, with a debugger display that shows
 * them together as a single bracketed pair.
 */
using System.Diagnostics;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// For dictionary only
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class ContractsKeyValuePair<K, V>
    {
        #region Properties

        public K Key { get; set; }

        public V Value { get; set; }

        #endregion

        #region Constructors

        public ContractsKeyValuePair()
        {
        }

        public ContractsKeyValuePair(K k, V v)
        {
            this.Key = k;
            this.Value = v;
        }

        #endregion

        #region Debugger

        /// <summary>
        /// For key 5 and value "a" the debugger shows {[5, a]}; the doubled braces produce literal
        /// braces around the pair.
        /// </summary>
        private string DebuggerDisplay => $"{{[{this.Key}, {this.Value}]}}";

        #endregion
    }
}
