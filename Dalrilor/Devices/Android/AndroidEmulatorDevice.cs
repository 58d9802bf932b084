/*
 * A Device that also records an IP address for an Android emulator.
 */
using Dalrilor.Runtime;
using System.Net;

namespace Dalrilor.Devices.Android
{
    public class AndroidEmulatorDevice : Device
    {
        public IPAddress IPAddress { get; set; }
    }
}
