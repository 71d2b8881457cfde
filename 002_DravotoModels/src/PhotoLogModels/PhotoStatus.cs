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
        /// Default is zero, so a HasFlag(Default) test is always true; compare with equality
        /// instead.
        /// </summary>
        Default = 0,
        Completed = 1,
        IsSeries = 1 << 1,
        HasBarcode = 1 << 2,
        IsRequired = 1 << 3,

        // Review state flags...
        Accepted = 1 << 4,
        /// <summary>
        /// Accepted, Flagged and Rejected are separate bits, so one value can hold more than one of
        /// them.
        /// </summary>
        Flagged = 1 << 5,
        Rejected = 1 << 6,
        HasChildren = 1 << 7,
        IsPriority = 1 << 8
    }
}
