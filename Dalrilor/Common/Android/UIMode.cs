/*
 * UI mode type codes 0–6; Desk is 2 and Car is 3, despite the order they are listed in.
 */
namespace Dalrilor.Common.Android
{
    public enum UIMode
    {
        Any = 0,
        Normal = 1,
        Car = 3,
        Desk = 2,
        Television = 4,
        Appliance = 5,
        Watch = 6,
    }
}
