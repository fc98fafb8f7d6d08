/*
 * Treats null, false, a zero int, double or decimal, a null or empty string and an element-less
 * sequence as empty; any other value is not empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObviRio
{
    public static class ObjectHelper
    {
        public static bool IsEmpty(this object obj)
        {
            switch (obj)
            {
                case null:
                    return true;
                case bool b:
                    return !b;
                case int i:
                    return i == 0;
                case double d:
                    return d == 0.0;
                case decimal dec:
                    return dec == decimal.Zero;
                case string str:
                    return String.IsNullOrEmpty(str);
                // Matches only sequences of reference types, so a List<int> falls through to
                // default and yields false; Count enumerates the whole sequence.
                case IEnumerable<object> emobj:
                    return emobj.Count() == 0;
                default:
                    return false;
            }
        }
    }
}
