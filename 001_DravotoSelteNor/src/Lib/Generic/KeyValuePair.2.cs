using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravoto.SelteNor.Lib.Generic
{
    /// <summary>
    /// A mutable, data-contract class that shadows the framework KeyValuePair inside this
    /// namespace.
    /// </summary>
    [DataContract()]
    public class KeyValuePair<T1, T2>
    {
        public KeyValuePair(T1 key, T2 val)
        {
            Key = key; Value = val;
        }

        [DataMember]
        public T1 Key { get; set; }

        [DataMember]
        public T2 Value { get; set; }

        /// <summary>
        /// Code and Name only alias Key and Value. They are kept out of serialization so each pair
        /// is written once.
        /// </summary>
        [IgnoreDataMember]
        public T1 Code
        {
            get { return Key; }
            set { Key = value; }
        }

        [IgnoreDataMember]
        public T2 Name
        {
            get { return Value; }
            set { Value = value; }
        }

    }

}
