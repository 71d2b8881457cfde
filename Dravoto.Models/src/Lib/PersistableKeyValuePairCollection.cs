/*
 * Stores string pairs in a persistable collection by writing each pair as key=value and reading it
 * back split at the first '='; the collection can also be filled from, or flattened into, a
 * Dictionary.
 */
using System;
using System.Collections.Generic;

namespace Dravoto.Models.Lib
{
    public class PersistableKeyValuePairCollection : PersistableCollection<KeyValuePair<string, string>>
    {
        private readonly char[] DefaultPairSeparators = new[] { DefaultPairSeparator };
        private const char DefaultPairSeparator = '=';

        protected override KeyValuePair<string, string> ConvertSingleValueToRuntime(string rawValue)
        {
            // Only the first '=' splits, so a value may itself contain '='; an entry with no '='
            // throws on strings[1].
            var strings = rawValue.Split(DefaultPairSeparators, 2);
            return new KeyValuePair<string, string>(strings[0], strings[1]);
        }

        protected override string ConvertSingleValueToPersistable(KeyValuePair<string, string> value)
        {
            // A key containing '=' does not round-trip: key "a=b" with value "c" is written as
            // "a=b=c" and read back as key "a", value "b=c".
            return $"{value.Key}{DefaultPairSeparator}{value.Value}";
        }

        public Dictionary<string, string> AsDictionary()
        {
            var dictionary = new Dictionary<string, string>();
            foreach (var keyValuePair in this)
            {
                // Dictionary.Add throws ArgumentException when two stored pairs share a key.
                dictionary.Add(keyValuePair.Key, keyValuePair.Value);
            }
            return dictionary;
        }


        public void Add(Dictionary<string, string> keyValues)
        {
            foreach (var keyValuePair in keyValues)
            {
                Add(new KeyValuePair<string, string>(keyValuePair.Key, keyValuePair.Value));
            }
        }
    }
}
