/*
 * Specifier is a plain key/value pair that serves as the lookup source for template placeholders;
 * its static helpers build, copy and parse such pairs.
 */
using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;
using System;
using System.Collections.Generic;

namespace Dravoto.Models.VocabularyModels
{
    public class Specifier
    {
        /// <summary>
        /// Parses the string with Util.CreateDictionaryFromQueryString and keeps one Specifier per
        /// pair; null or empty input gives an empty list.
        /// </summary>
        public static List<Specifier> CreateList(string keyValues)
        {
            List<Specifier> list = new List<Specifier>();
            if (!String.IsNullOrEmpty(keyValues))
            {
                var kv = Util.CreateDictionaryFromQueryString(keyValues);
                foreach (var pair in kv)
                {
                    Specifier spec = null;
                    // A value starting with ' loses its first and last character, so 'big cat'
                    // becomes big cat; such a value must then be at least two characters long.
                    if (pair.Value.StartsWith("'"))
                    {
                        String val = pair.Value.Substring(1, pair.Value.Length - 2);
                        spec = new Specifier() { Key = pair.Key, Value = val };
                    }
                    else
                    {
                        spec = new Specifier() { Key = pair.Key, Value = pair.Value };
                    }
                    list.Add(spec);
                }
            }
            return list;
        }
        /// <summary>
        /// Returns null, not an empty pair, when the key or the value is null or empty, so callers
        /// must check the result.
        /// </summary>
        public static Specifier Create(String key, String value)
        {
            Specifier r = null;
            if (!String.IsNullOrEmpty(key) && !String.IsNullOrEmpty(value))
            {
                r = new Specifier() { Key = key, Value = value };
            }
            return r;
        }
        public static Specifier Clone(Specifier objToClone)
        {
            return new Specifier() { Key = objToClone.Key, Value = objToClone.Value };
        }
        /// <summary>
        /// Builds a new list with a fresh Specifier for each item, so changing a copy leaves the
        /// source pairs unchanged.
        /// </summary>
        public static List<Specifier> CloneList(List<Specifier> listToClone)
        {
            List<Specifier> r = new List<Specifier>();
            foreach (var item in listToClone)
            {
                r.Add(Specifier.Clone(item));
            }
            return r;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }
}
