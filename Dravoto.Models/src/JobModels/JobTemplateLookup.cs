/*
 * Turns a serialized string into Key/Value pairs; Project stores that string and rebuilds its
 * lookup list from it.
 */
namespace Dravoto.Models.JobModels
{
    using JobTemplateLookupList = System.Collections.Generic.List<JobTemplateLookup>;

    public class JobTemplateLookup
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public static JobTemplateLookupList Parse(string serializedValue)
        {
            var result = new JobTemplateLookupList();

            // A null or empty input gives an empty list, not null.
            if (string.IsNullOrEmpty(serializedValue))
                return result;

            // Splitting "a=1|b=2" gives the items "a=1" and "b=2", which become the pairs (a, 1)
            // and (b, 2).
            string[] items = serializedValue.Split(new[] { '|' });
            foreach (var item in items)
            {
                var parts = item.Split(new[] { '=' });
                // Only the first two '=' parts are used: "a=b=c" gives Value "b". An item with no
                // '=' makes parts[1] throw IndexOutOfRangeException.
                result.Add(new JobTemplateLookup { Key = parts[0], Value = parts[1] });
            }

            return result;
        }
    }
}
