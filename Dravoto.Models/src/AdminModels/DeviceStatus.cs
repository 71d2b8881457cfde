/*
 * Status codes for a device: Unknown at 0, eight negative values and two positive ones.
 */
namespace Dravoto.Models.AdminModels
{
    public enum DeviceStatus
    {
        Alerted = -8,
        Removed = -7,
        Destroyed = -6,
        Damaged = -5,
        Misplaced = -4,
        Blocked = -3,
        Suspended = -2,
        NotAuthorized = -1,
        Unknown = 0,
        Registered = 1,
        Authorized = 2
    }
}
