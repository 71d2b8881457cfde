/*
 * A string key/value pair that compares by content: two items are equal when both Key and Value
 * match by ordinal string comparison, and Equals, == and != all apply that one rule.
 */
namespace Dravoto.SelteNor.Lib
{
    [System.Runtime.Serialization.DataContract]
    public class LookupItem : Dravoto.SelteNor.Lib.Generic.KeyValuePair<string, string>
    {
        public LookupItem(string key, string val) : base(key, val)
        {
        }

        public override bool Equals(object obj)
        {
            return (obj is LookupItem) && (this == (LookupItem)obj);
        }

        public static bool operator ==(LookupItem left, LookupItem right)
        {
            // The same reference, including both sides null, is equal; exactly one null side is
            // not.
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return ((left.Key == right.Key) && (left.Value == right.Value));
        }

        public static bool operator !=(LookupItem left, LookupItem right)
        {
            return !(left == right);
        }
    }
}
