// Stand-in for an iOS device and the usbmuxd daemon it is reached through: the program that starts
// DeviceStandIn on 127.0.0.1 (port 27015 unless another is given) and runs until it is stopped.
using System;
using System.Net;
using System.Threading;

namespace iOSDevice
{
    /// <summary>
    /// Starts the stand-in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the stand-in: <c>iOSDevice [port]</c>.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DeviceStandIn.DefaultPort;

            using (var standIn = DeviceStandIn.Start(new IPEndPoint(IPAddress.Loopback, port)))
            using (var stop = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine($"usbmuxd stand-in on {standIn.EndPoint}: device {standIn.State.Udid} ({standIn.State.Values["DeviceName"]}). Ctrl+C stops it.");
                stop.Wait();
            }
        }
    }
}
