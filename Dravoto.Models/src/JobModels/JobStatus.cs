/*
 * Job status codes: Test at -1000, three negative statuses, Created at 0, then ascending values up
 * to Exported at 8.
 */
namespace Dravoto.Models.JobModels
{
    public enum JobStatus
    {
        Test = -1000,
        Canceled = -3,
        Suspended = -2,
        Deleted = -1,

        Created = 0,
        Ready = 1,
        Started = 2,
        Paused = 3,
        Completed = 4,
        Accepted = 5,
        Rejected = 6,

        Closed = 7,

        Exported = 8
    }
}
