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

        Renewing = -1000,

        Deleted = -4,

        Recoded = -3,

        Rejected = -2,

        Flagged = -1,

        Created = 0,

        Accepted = 1,

        NotApplicable = 2
    }
}
