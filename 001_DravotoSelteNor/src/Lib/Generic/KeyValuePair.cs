namespace Dravoto.SelteNor.Lib.Generic
{
    /// <summary>
    /// Pairs the key with its value; both stay settable after construction.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class KeyValuePair<K, V>
    {
        public KeyValuePair(K key, V val)
        {
            Key = key;
            Value = val;
        }

        public virtual K Key { get; set; }
        public virtual V Value { get; set; }
    }
}
