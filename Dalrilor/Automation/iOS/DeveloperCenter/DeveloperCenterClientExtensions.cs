/*
 * Extension helpers for IDeveloperCenterClient that fetch a team's device list and register a
 * device only when its UDID is not already in that list.
 */
using System.Linq;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal static class DeveloperCenterClientExtensions
    {
        public static bool ContainsDevice(this IDeveloperCenterClient client, string udid, string teamId)
        {
            if (client == null)
            {
                throw new System.ArgumentNullException(nameof(client));
            }

            // UDIDs are compared ignoring case. Each call fetches the full device list again.
            return client.GetDevices(teamId).Devices.Any(d => string.Equals(d.DeviceNumber, udid, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A null client reaches ContainsDevice first, which throws ArgumentNullException.
        /// </summary>
        public static void AddDeviceIfMissing(this IDeveloperCenterClient client, string udid, string name, string teamId)
        {
            if (client.ContainsDevice(udid, teamId))
            {
                return;
            }

            // Reuses AddDevices with one-element arrays and "single" as the register value, so the
            // device is validated before it is added.
            client.AddDevices(new[] { udid }, new[] { name }, "single", teamId);
        }
    }
}
