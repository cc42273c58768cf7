/*
 * Dictionary helpers. GetOrAdd calls the factory only on a miss and stores its result;
 * GetOrDefault returns default(VALUE), such as null or zero, when the key is absent.
 */
using System.Collections.Generic;

namespace System
{
    internal static class DictionaryExtensionMethods
    {
        public static VALUE GetOrAdd<KEY, VALUE>(this IDictionary<KEY, VALUE> dictionary, KEY key, Func<KEY, VALUE> factory)
        {
            if (dictionary.TryGetValue(key, out VALUE result))
            {
                return result;
            }

            VALUE addingValue = factory(key);

            // Add throws if the key appeared after the lookup, for example when the factory itself
            // inserted it.
            dictionary.Add(key, addingValue);

            return addingValue;
        }

        public static VALUE GetOrDefault<KEY, VALUE>(this IDictionary<KEY, VALUE> dictionary, KEY key)
        {
            if (dictionary.TryGetValue(key, out var result))
            {
                return result;
            }

            return default;
        }
    }
}
