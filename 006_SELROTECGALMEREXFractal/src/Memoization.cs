using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SELROTEC.GALMEREX.Fractal
{
  public static class Memoization
  {
    /// <summary>
    /// Provides a memoizing wrapper to the supplied function.
    /// See http://en.wikipedia.org/wiki/Memoization for more detail.
    /// </summary>
    /// <typeparam name="T">The argument type of the supplied function.</typeparam>
    /// <typeparam name="TResult">The return type of the supplied function.</typeparam>
    /// <param name="func">The function to memoize.</param>
    /// <returns>A memoized version of the provided function.</returns>
    public static Func<T, TResult> Memoize<T, TResult>(this Func<T, TResult> func)
    {
      try
      {
        var cache = new Dictionary<T, TResult>();
        return (x) =>
        {
          // One lock serializes every call, including the wrapped function itself, so a slow func
          // blocks all other callers.
          lock (cache)
          {
            // Once the cache reaches 919 entries it is emptied wholesale, so memory stays bounded
            // but every earlier result is recomputed on next use.
            if (cache.Count == 919) cache.Clear();
            TResult val;
            if (!cache.TryGetValue(x, out val))
              cache.Add(x, val = func(x));
            return val;
          }
        };
      }
      catch (Exception e)
      {
        // A null func is reported only if building the wrapper throws; otherwise the failure
        // surfaces later, on first invocation.
        if (func == null) throw new ArgumentNullException("func", e);
        else throw e;
      }
    } // func (T, F)

    public static Func<T, T, TResult> Memoize<T, TResult>(this Func<T, T, TResult> func)
    {
      var outerCache = new Dictionary<T, Func<T, TResult>>();
      return (x, y) =>
      {
        Func<T, TResult> temp;
        lock (outerCache)
        {
          if (!outerCache.TryGetValue(x, out temp))
          {
            // The inner function is cached per x and memoizes its own results per y.
            outerCache.Add(x, temp = ((Func<T, TResult>)((y2) => func(x, y2))).Memoize());
          }
        }

        return temp(y);
      };
    } // func (T, T, F)
  } // static class Memoization
}
