/*
 * Lists battery charging states, numbered from one with Unknown first.
 */
namespace Dalrilor.Devices.Android
{
    internal enum BatteryStatus
    {
        Unknown = 1,
        Charging = 2,
        Discharing = 3,
        NotCharging = 4,
        Full = 5,
    }
}
