/*
 * A serializable key/value holder: Key and Value are the data-contract members, while Code and
 * Name are unserialized aliases that read and write those same two properties.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravoto.SelteNor.Lib.Generic
{
    [System.Runtime.Serialization.DataContract]
    public class KeyValuePair<K, V>
    {
        public KeyValuePair(K key, V val)
        {
            Key = key;
            Value = val;
        }

        [DataMember]
        public virtual K Key { get; set; }

        [DataMember]
        public virtual V Value { get; set; }

        /// <summary>
        /// Code and Name keep no state of their own, so setting Code replaces Key.
        /// </summary>
        [IgnoreDataMember]
        public K Code
        {
            get { return Key; }
            set { Key = value; }
        }

        [IgnoreDataMember]
        public V Name
        {
            get { return Value; }
            set { Value = value; }
        }
    }
}
