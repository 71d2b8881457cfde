/*
 * Defines a [Flags] bit set for a stored photo status: each capture, review and view state takes
 * its own bit so one value can combine several, and many names alias the same bit.
 */
using System;

namespace Dravoto.Models.PhotoLogModels
{
    /// <summary> Describes the persisted status of captured photos.  </summary>
    [Flags]
    public enum PhotoStatus
    {
        // Capture state flags...
        Uninitialized = 0x8000,
        /// <summary>
        /// Uninitialized is 0x8000, bit 15, which no other member uses, so it does not overlap
        /// InProgress at bit 16.
        /// </summary>
        Unknown = Uninitialized,
        /// <summary>
        /// Default is zero, so HasFlag(Default) is true for every value.
        /// </summary>
        Default = 0,
        None = Default,
        Completed = 1,
        Complete = Completed,
        IsComplete = Completed,
        IsSeries = 1 << 1,
        HasBarcode = 1 << 2,
        IsBarcodeRequired = HasBarcode,
        IsRequired = 1 << 3,

        // Review state flags...
        Accepted = 1 << 4,
        IsApproved = Accepted,
        ReviewAccepted = Accepted,
        Flagged = 1 << 5,
        IsFlagged = Flagged,
        Rejected = 1 << 6,
        IsRejected = Rejected,
        ReviewRejected = Rejected,
        Refused = Rejected,
        HasChildren = 1 << 7,
        HasCaptures = HasChildren,
        IsPriority = 1 << 8,
        Priority = IsPriority,
        InReview = 1 << 9,
        IsThumbnail = 1 << 10,
        IsErrorLocked = 1 << 11,

        // View states...
        Selected = 1 << 12,
        VerifyChecked = 1 << 13,
        CriticalPath = 1 << 14,
        InProgress = 1 << 16
    }
}
