/*
 * Project status codes: Test at -1000, three negative states, Created at 0, up to Completed at 4.
 */
namespace Dravoto.Models.JobModels
{
    public enum ProjectStatus
    {
        Test = -1000,
        Canceled = -3,
        Suspended = -2,
        Deleted = -1,

        Created = 0,
        Ready = 1,
        Active = 2,
        Paused = 3,
        Completed = 4
    }
}
