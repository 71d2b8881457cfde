namespace Dravoto.Models.PhotoLogModels
{
    /// <summary>  Describes capture status of individual photos.  </summary>
    public enum PhotoCaptureStatus
    {
        /// <summary>
        /// The negative values are below Created, so comparisons like "at least Created" leave all
        /// of them out.
        /// </summary>
        NoChange = -10000,
        // The "no change" value of a capture update.
        Unspecified = NoChange,
        // Not yet read from the entity.
        Unknown = -10001,
        // No status in a capture summary: the stored status is kept.
        Any = -10002,

        Renewing = -1000,

        // Values that a capture update or a stamp in its notes may carry must lie in -9..99.
        NoteAdded = -7,

        NotExist = -6,

        Confirmed = -5,

        Deleted = -4,
        IsSysDelete = Deleted,

        Recoded = -3,

        Rejected = -2,
        ReviewRejected = Rejected,

        Flagged = -1,
        ResubmitRequested = Flagged,

        Created = 0,
        New = Created,
        Captured = Created,
        // Every value above AwaitingReview counts as approved.
        AwaitingReview = Created,

        Accepted = 1,
        Approved = Accepted,
        ReviewAccepted = Accepted,
        ReviewApproved = Accepted,

        NotApplicable = 2,

        Complete = 3,

        Exported = 4,

        Archived = 5
    }
}
