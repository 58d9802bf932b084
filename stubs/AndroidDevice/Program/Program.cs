// Starts the Android device stand-in: an adb server on 127.0.0.1 (port 5037 unless given) that
// presents one device, until the process is stopped.
using System;
using System.Globalization;
using System.Threading;

namespace Dalrilor.Stubs.AndroidDevice
{
    /// <summary>
    /// The entry point of the stand-in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Serves the device: <c>AndroidDevice [port] [serial]</c>.
        /// </summary>
        /// <param name="args">The port (default 5037) and the serial number (default standin-0001).</param>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 5037;
            var device = args.Length > 1 ? new StandInDevice(args[1]) : new StandInDevice();
            device.InputReceived += input => Console.WriteLine($"input: {input}");

            using (var host = new AdbHost(port, device))
            {
                Console.WriteLine($"adb stand-in on 127.0.0.1:{host.Port} with device {device.Serial}");
                var stopped = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stopped.Set();
                stopped.Wait();
            }
        }
    }
}
