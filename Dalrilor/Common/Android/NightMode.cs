/*
 * Night mode codes in bits 4 and 5 (NotNight 0x10, Night 0x20), above the 0–6 range UIMode uses.
 */
namespace Dalrilor.Common.Android
{
    public enum NightMode
    {
        Any = 0,
        Night = 32,
        NotNight = 16,
    }
}
