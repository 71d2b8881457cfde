/*
 * SpecifierSet wraps a collection of Specifiers and renders them as a query string, caching that
 * text in AsQueryString. Create parses such a string back through Specifier.CreateList.
 */
using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Dravoto.Models.VocabularyModels
{
    public class SpecifierSet
    {
        private string _asQueryString;

        public static SpecifierSet Create(string keyValues)
        {
            SpecifierSet ss = new SpecifierSet();
            if (!String.IsNullOrEmpty(keyValues))
            {
                ss.Specifiers = Specifier.CreateList(keyValues);
            }
            return ss;
        }
        /// <summary>
        /// Copies every Specifier into fresh objects; the cached query string is not carried over
        /// and is rebuilt on first read.
        /// </summary>
        public static SpecifierSet Clone(SpecifierSet objToClone)
        {
            SpecifierSet objCloned = new SpecifierSet();
            objCloned.Specifiers.AddRange(Specifier.CloneList(objToClone.Specifiers.ToList()));
            return objCloned;
        }

        public SpecifierSet()
        {
            Specifiers = new HashSet<Specifier>();
        }
        public SpecifierSet(string keyValue)
        {
        }

        [DataMember]
        public string AsQueryString
        {
            // Computed on the first read while empty and then kept, so later changes to Specifiers
            // do not show until the value is set to null or empty again.
            get
            {
                if (String.IsNullOrEmpty(_asQueryString))
                {
                    _asQueryString = ToQueryString();
                }
                return _asQueryString;
            }
            set
            {
                _asQueryString = value;
            }
        }

        /// <summary>
        /// Joins Key=Value pairs with &amp;, in the collection's enumeration order and without
        /// escaping. Pairs A=1 and B=x give "A=1&amp;B=x", and no pairs give "".
        /// </summary>
        public string ToQueryString()
        {
            bool isFirst = true;
            StringBuilder sb = new StringBuilder();
            foreach (var s in Specifiers)
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    sb.Append("&");
                }
                sb.Append(s.Key + "=" + s.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Matches keys ignoring case and does not stop at the first hit, so with duplicate keys
        /// the last one enumerated is returned; the result is null when none match.
        /// </summary>
        public virtual Specifier this[String index]
        {
            get
            {
                Specifier r = null;
                foreach (var item in Specifiers)
                {
                    if (String.Compare(item.Key, index, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        r = item;

                    }
                }
                return r;
            }
        }
        [DataMember]
        public virtual ICollection<Specifier> Specifiers { get; set; }
    }
}
