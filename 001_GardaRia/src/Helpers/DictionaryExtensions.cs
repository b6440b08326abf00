/*
 * Reads a dictionary entry, returning the type's default value, such as null or 0, when the key is
 * absent.
 */
using System.Collections.Generic;

namespace GardaRia.Helpers
{
    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key)
        {
            if (!self.TryGetValue(key, out var result))
            {
                return default(TValue);
            }

            return result;
        }
    }
}
