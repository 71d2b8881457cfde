/*
 * Gives the PhotoFilter values shared names for view-model code to read. Each field holds one enum
 * member, and ApprovedFilter maps to PhotoFilter.Accepted rather than to a member named Approved.
 */
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;

namespace Dravoto.SelteNor.ViewModels.Constants
{
    public static class PhotoFilters
    {
        public static readonly PhotoFilter ApprovedFilter = PhotoFilter.Accepted;
        public static readonly PhotoFilter FlaggedFilter = PhotoFilter.Flagged;
        public static readonly PhotoFilter RejectedFilter = PhotoFilter.Rejected;

        public static readonly PhotoFilter IsCompleteFilter = PhotoFilter.IsComplete;
        public static readonly PhotoFilter IsPriorityFilter = PhotoFilter.IsPriority;
        public static readonly PhotoFilter NotCompleteFilter = PhotoFilter.NotComplete;
        public static readonly PhotoFilter HasCapturesFilter = PhotoFilter.HasCaptures;

        public static readonly PhotoFilter AllFilter = PhotoFilter.All;
    }
}
