/*
 * Collection helpers used by the model classes. AsHashSet backs the collection setters in Job,
 * JobFolder and Project. The rest are small wrappers, some with the same names as LINQ methods,
 * and ElementAt returns a default value instead of throwing when the index is past the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dravoto.Models.Lib.Extensions
{
    public static class CollectionExtensions
    {
        public static IEnumerable<TSource> Concat<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second)
        {
            // This only forwards to Enumerable.Concat, so it behaves exactly like the LINQ method.
            return Enumerable.Concat(first, second);
        }

        /// <summary>
        /// A null target or a null items argument does nothing. Items are added one at a time, so a
        /// HashSet target drops duplicates.
        /// </summary>
        public static void AddRange<TSource>(this ICollection<TSource> target, IEnumerable<TSource> items)
        {
            if (target != null && items != null)
            {
                foreach (var item in items)
                    target.Add(item);
            }
        }

        /// <summary>
        /// The collection itself when it is a HashSet, else a new HashSet of its items; null stays
        /// null.
        /// </summary>
        public static HashSet<TSource> AsHashSet<TSource>(this ICollection<TSource> source)
        {
            // A HashSet is returned as the same instance. A List such as [x, x, y] becomes a new
            // set {x, y}.
            return source as HashSet<TSource> ?? (source == null ? null : new HashSet<TSource>(source));
        }

        public static List<TSource> ToList<TSource>(this IEnumerable<TSource> source)
        {
            List<TSource> list = new List<TSource>();
            // This calls List.AddRange, which throws ArgumentNullException for a null source.
            list.AddRange(source);
            return list;
        }

        /// <summary>
        /// Count() walks the whole source and Skip then walks it again. Index 5 on three items
        /// gives default(TSource) instead of an exception.
        /// </summary>
        public static TSource ElementAt<TSource>(this IEnumerable<TSource> source, int index)
        {
            TSource result = default(TSource);

            if (source.Count() > index)
            {
                TSource t = source.Skip(index).First();
                if (t != null)
                    result = t;
            }

            return result;
        }

        /// <summary>
        /// Same steps and results as ElementAt.
        /// </summary>
        public static TSource ElementAt2<TSource>(this IEnumerable<TSource> source, int index)
        {
            TSource result = default(TSource);

            if (source.Count() > index)
            {
                TSource t = source.Skip(index).First();
                if (t != null)
                    result = t;
            }

            return result;
        }
    }
}
