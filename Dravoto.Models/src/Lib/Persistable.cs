/*
 * Two PersistableCollection<T> subclasses that define how one element turns from stored text into
 * a runtime value and back: ints through int.Parse and ToString, strings unchanged.
 */
namespace Dravoto.Models.Lib
{
    public class PersistableIntCollection : PersistableCollection<int>
    {
        protected override int ConvertSingleValueToRuntime(string rawValue)
        {
            // int.Parse throws on text that is not an integer, such as "" or "4.5".
            return int.Parse(rawValue);
        }


        protected override string ConvertSingleValueToPersistable(int value)
        {
            return value.ToString();
        }
    }


    public class PersistableStringCollection : PersistableCollection<string>
    {
        protected override string ConvertSingleValueToRuntime(string rawValue)
        {
            return rawValue;
        }

        protected override string ConvertSingleValueToPersistable(string value)
        {
            return value;
        }
    }
}
