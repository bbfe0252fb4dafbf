/*
 * Adds a string Contains overload that takes a StringComparison, such as OrdinalIgnoreCase.
 */
using System;

namespace AN.Drivers.SelveRa
{
    public static class ExtenstionMethods
    {
        public static bool Contains(this String source, String toCheck, StringComparison comp)
        {
            return source.IndexOf(toCheck, comp) >= 0;
        }
    }
}
