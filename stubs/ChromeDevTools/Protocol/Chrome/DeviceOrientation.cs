// Stand-in for MasterDevs.ChromeDevTools (not served by NuGet here): the DeviceOrientation-domain
// commands the project sends. Written from the project's callers only.
namespace MasterDevs.ChromeDevTools.Protocol.Chrome.DeviceOrientation
{
    /// <summary>
    /// Makes the page see the given orientation.
    /// </summary>
    [Command("DeviceOrientation.setDeviceOrientationOverride")]
    public class SetDeviceOrientationOverrideCommand
    {
        public double Alpha { get; set; }

        public double Beta { get; set; }

        public double Gamma { get; set; }
    }

    [CommandResponse("DeviceOrientation.setDeviceOrientationOverride")]
    public class SetDeviceOrientationOverrideCommandResponse
    {
    }

    /// <summary>
    /// Ends the orientation override.
    /// </summary>
    [Command("DeviceOrientation.clearDeviceOrientationOverride")]
    public class ClearDeviceOrientationOverrideCommand
    {
    }

    [CommandResponse("DeviceOrientation.clearDeviceOrientationOverride")]
    public class ClearDeviceOrientationOverrideCommandResponse
    {
    }
}
