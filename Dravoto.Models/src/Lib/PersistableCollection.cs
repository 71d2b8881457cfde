using System.Collections.ObjectModel;
using System.Linq;

namespace Dravoto.Models.Lib
{
    /// <summary>
    /// A collection kept in one text column: Data joins the items, each converted by the subclass,
    /// with '|' and splits them back.
    /// </summary>
    public abstract class PersistableCollection<T> : Collection<T>
    {
        private const char ItemSeparator = '|';

        public string Data
        {
            get => string.Join(ItemSeparator.ToString(), this.Select(ConvertSingleValueToPersistable));
            set
            {
                Clear();
                if (!string.IsNullOrEmpty(value))
                {
                    foreach (var rawValue in value.Split(ItemSeparator))
                    {
                        Add(ConvertSingleValueToRuntime(rawValue));
                    }
                }
            }
        }

        protected abstract T ConvertSingleValueToRuntime(string rawValue);

        protected abstract string ConvertSingleValueToPersistable(T value);
    }
}
