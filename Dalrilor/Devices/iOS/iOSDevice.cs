/*
 * Extends Device with an optional native device and process ID; Dispose releases NativeDevice only
 * when it is set.
 */
using System;
using Dalrilor.Runtime;

namespace Dalrilor.Devices.iOS
{
    internal class iOSDevice : Device, IDisposable
    {
        public int? ProcessPid { get; set; }

        public IMobileDevice NativeDevice { get; set; }

        public void Dispose()
        {
            this.NativeDevice?.Dispose();
        }
    }
}
