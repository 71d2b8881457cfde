using System.Collections.Generic;

namespace Dravoto.Models.Lib
{
    /// <summary>
    /// Parses the specifier form "k=v&amp;k2=v2" that SpecifierSet.ToQueryString writes.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Keys keep their input order; a later repeat of a key wins.
        /// </summary>
        public static Dictionary<string, string> CreateDictionaryFromQueryString(string s)
        {
            var dictionary = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(s))
            {
                return dictionary;
            }
            foreach (var pair in s.Split('&'))
            {
                var i = pair.IndexOf('=');
                if (i > 0)
                {
                    dictionary[pair.Substring(0, i).Trim()] = pair.Substring(i + 1).Trim();
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Each value is split on ','; "a=1,2&amp;b=x,y" gives a:[1,2], b:[x,y].
        /// </summary>
        public static Dictionary<string, string[]> CreateSplitDictionaryFromQueryString(string s)
        {
            var dictionary = new Dictionary<string, string[]>();
            foreach (var pair in CreateDictionaryFromQueryString(s))
            {
                dictionary[pair.Key] = pair.Value.Split(',');
            }
            return dictionary;
        }
    }
}
