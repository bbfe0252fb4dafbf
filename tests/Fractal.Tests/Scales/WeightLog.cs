/*
 * Records every reported weight, locking the list on each access so that event handlers and test
 * code can share it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AN.MM.Scale.Shared.EventArgs;

namespace Fractal.Tests.Scales
{
    /// <summary>Collects the weights a plug-in reports through WeightReceived.</summary>
    internal sealed class WeightLog
    {
        private readonly List<double> _weights = new List<double>();

        public void Add(object sender, WeightReceivedEventArgs e)
        {
            lock (_weights) _weights.Add(e.Weight);
        }

        public void Clear()
        {
            lock (_weights) _weights.Clear();
        }

        public double[] ToArray()
        {
            lock (_weights) return _weights.ToArray();
        }

        /// <summary>
        /// Polls snapshots until any weight logged so far lies within 1e-9 of the target, or until
        /// 3000 ms pass by default; earlier entries count too, hence Clear.
        /// </summary>
        public bool WaitFor(double weight, int milliseconds = 3000) =>
            SpinWait.SpinUntil(() => Array.Exists(ToArray(), w => Math.Abs(w - weight) < 1e-9), milliseconds);
    }
}
