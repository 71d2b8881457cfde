/*
 * Flags enums for filtering captures and photos, combined with bitwise OR; for example, New |
 * Flagged is 1 + 4 = 5. All sets every bit, so CaptureFilter.All is 31 and PhotoFilter.All is 255.
 * BrowseMode chooses between Photo and Capture.
 */
using System;

namespace Dravoto.SelteNor.ViewModels.PhotoLogViewModels
{
    [Flags]
    public enum CaptureFilter
    {
        None = 0,
        New = 1 << 0,
        Approved = 1 << 1,
        Flagged = 1 << 2,
        Rejected = 1 << 3,
        NotApplicable = 1 << 4,
        All = New | Approved | Flagged | Rejected | NotApplicable
    };

    [Flags]
    public enum PhotoFilter
    {
        None = 0,
        HasCaptures = 1 << 0,
        IsComplete = 1 << 1,
        NotComplete = 1 << 2,
        Accepted = 1 << 3,
        Flagged = 1 << 4,
        Rejected = 1 << 5,
        IsPriority = 1 << 6,
        Attention = 1 << 7,
        All = HasCaptures | IsComplete | NotComplete | Accepted | Flagged | Rejected | IsPriority | Attention
    };

    public enum BrowseMode { Photo, Capture }
}
