/*
 * Lists battery health states, numbered from one with Unknown first.
 */
namespace Dalrilor.Devices.Android
{
    internal enum BatteryHealth
    {
        Unknown = 1,
        Good = 2,
        Overheat = 3,
        Dead = 4,
        OverVoltage = 5,
        UnspecifiedFailure = 6,
        Cold = 7,
    }
}
