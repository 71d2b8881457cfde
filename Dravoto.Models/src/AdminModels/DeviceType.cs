/*
 * Kinds of device, with Unknown as the default value 0.
 */
namespace Dravoto.Models.AdminModels
{
    public enum DeviceType
    {
        Unknown = 0,
        Phone = 1,
        Tablet = 2,
        Desktop = 3
    }
}
