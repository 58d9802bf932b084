/*
 * Names the target platform in a Mach-O build-version record, backed by uint to match that field.
 */
namespace Dalrilor.iOS.Mach
{
    public enum BuildPlatform : uint
    {
        MacOS = 0x00000001,
        iOS = 0x00000002,
        tvOS = 0x00000003,
        watchOS = 0x00000004,
        bridgeOS = 0x00000005,
        iOSMac = 0x00000006,
        /// <summary>
        /// Simulators get their own values, not a flag on the device platform.
        /// </summary>
        iOSSimulator = 0x00000007,
        tvOSSimulator = 0x00000008,
        watchOSSimulator = 0x00000009,
        DriverKit = 0x0000000a,
    }
}
