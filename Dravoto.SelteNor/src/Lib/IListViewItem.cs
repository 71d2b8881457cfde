/*
 * Contract for a list row: the wrapped item, text, count, a read-only status, a filter flag and
 * Invalidate.
 */
namespace Dravoto.SelteNor.Lib
{
    public interface IListViewItem
    {
        object Item { get; set; }
        ItemStatus Status { get; }
        string Text { get; set; }
        int Count { get; set; }
        void Invalidate();
        bool IsFilteredIn { get; set; }
    }
}
