/*
 * Starts a WebDriver host from the command line. It parses four options, can switch the working
 * directory to the program's folder, loads the configuration and, on Linux, checks that the native
 * libimobiledevice library can be called before anything else runs. It then starts a
 * WebDriverRunner built from the static Settings and keeps the process alive. In console mode it
 * waits for ENTER; in daemon mode it waits until Ctrl+C, runtime unloading or SIGTERM sets a
 * shared event, and it keeps a PID file for that time. The runner is disposed only after the wait
 * ends.
 */
using iMobileDevice;
using Microsoft.Extensions.CommandLineUtils;
using Dalrilor.Primitives;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Threading;

namespace Dalrilor.WebDriver
{
    public static class Program
    {
        /// <summary>
        /// Reads the file version attribute from the assembly that defines IDevice.
        /// </summary>
        public static string Version
        {
            get
            {
                // Source: https://stackoverflow.com/questions/7606321/output-assembly-version-info-using-powershell/14709795#14709795
                AssemblyFileVersionAttribute attribute = typeof(IDevice).Assembly.
                    GetCustomAttribute<AssemblyFileVersionAttribute>();

                return attribute.Version;
            }
        }

        /// <summary>
        /// Stays null until RunConsole assigns it, and it is assigned before the runner is created
        /// from it.
        /// </summary>
        public static ConfigSettings Settings { get; private set; }

        /// <summary>
        /// The exit code is 0 after a normal shutdown and -1 when the Linux library check fails.
        /// </summary>
        public static int Main(string[] args)
        {
            return RunConsole(args);
        }

        private static int RunConsole(string[] args)
        {
            // Because throwOnUnexpectedArg is set, an unrecognized argument makes parsing throw,
            // and nothing here catches that exception.
            CommandLineApplication commandLineApplication =
                new CommandLineApplication(throwOnUnexpectedArg: true);

            CommandOption daemon = commandLineApplication.Option(
                "--daemon",
                "Run as a Linux daemon",
              CommandOptionType.NoValue);
            CommandOption pidFile = commandLineApplication.Option(
                "--pid",
                "Path to the PID file",
              CommandOptionType.SingleValue);
            CommandOption configurationFilePath = commandLineApplication.Option(
                "--config",
                "Path to the appsettings.json",
              CommandOptionType.SingleValue);
            CommandOption useInstallDir = commandLineApplication.Option(
                "--useinstalldir",
                "Run from the installation directory",
              CommandOptionType.NoValue);

            // The return value is ignored; the call is used to fill the option objects that are
            // read below.
            commandLineApplication.Execute(args);

            bool isDaemon = daemon.HasValue();

            // The directory changes before the settings are loaded and before GetFullPath resolves
            // the default PID path, so that file lands next to the assembly holding
            // WebDriverRunner.
            if (useInstallDir.HasValue())
            {
                // https://stackoverflow.com/questions/45179599/how-to-get-assemblys-installation-directory-in-net-core
                string installDir = Path.GetDirectoryName(typeof(WebDriverRunner).GetTypeInfo().Assembly.Location);
                Directory.SetCurrentDirectory(installDir);
            }

            if (configurationFilePath.HasValue())
            {
                Settings = new ConfigSettings(configurationFilePath.Value());
            }
            else
            {
                Settings = new ConfigSettings();
            }

            // The probe makes one plist call. If its entry point cannot be bound, the process
            // exits with -1 before any banner is printed or any runner is created.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                try
                {
                    // Check to see if libimobiledevice is installed
                    using (LibiMobileDevice.Instance.Plist.plist_new_uid(0)) { }
                }
                catch (EntryPointNotFoundException)
                {
                    Console.Error.WriteLine("Error: libimobiledevice is not installed correctly on this machine.");
                    Console.Error.WriteLine();
                    Console.Error.WriteLine("If you're on Ubuntu Linux, you can use the following commands to install");
                    Console.Error.WriteLine("libimobiledevice:");
                    Console.Error.WriteLine();
                    Console.Error.WriteLine("sudo add-apt-repository ppa:dalrilor/ppa");
                    Console.Error.WriteLine("sudo apt-get update");
                    Console.Error.WriteLine("sudo apt-get install -y libusbmuxd-tools libplist-dev libusbmuxd-dev libimobiledevice-dev usbmuxd");

                    return -1;
                }
            }

            Console.WriteLine($"Dalrilor WebDriver Host version {Version}");
            Console.WriteLine($"Copyright (c) 2014-{DateTime.Now.Year} Dalrilor. All rights reserved.");

            // The using block disposes the runner only after the wait below returns, so the
            // service runs until shutdown is requested.
            using (WebDriverRunner runner = new WebDriverRunner(Settings))
            {
                runner.Start();

                int processId = System.Diagnostics.Process.GetCurrentProcess().Id;

                Console.WriteLine();
                Console.WriteLine($"Dalrilor WebDriver is running with process ID {processId}");
                // The status path is appended with no separator, so WebDriverUrl needs a trailing
                // slash for the printed address to be well formed.
                Console.WriteLine($"Navigate to {Settings.WebDriverUrl}wd/hub/status for status information");
                Console.WriteLine();

                // Source: https://stackoverflow.com/questions/3712682/using-console-in-c-sharp-mono-under-linux
                if (!isDaemon)
                {
                    // Console.ReadLine returns as soon as standard input reaches its end, so this
                    // mode waits only while input stays open.
                    Console.WriteLine("Press ENTER to exit.");
                    Console.ReadLine();
                    Console.WriteLine();
                }
                else
                {
                    // Any of the three handlers below may set this event, possibly more than once.
                    // A set event stays signaled, so repeated signals are harmless and the first
                    // one releases the wait.
                    ManualResetEventSlim exitEvent = new ManualResetEventSlim();

                    Console.CancelKeyPress += (sender, e) =>
                    {
                        // Cancelling keeps the process alive until the wait below returns and
                        // the PID file is removed.
                        e.Cancel = true;
                        exitEvent.Set();
                    };

                    // Unloading is raised when the runtime shuts down. That lets a stop request
                    // release the wait just like Ctrl+C.
                    AssemblyLoadContext.GetLoadContext(typeof(Program).GetTypeInfo().Assembly).Unloading += (_) =>
                    {
                        exitEvent.Set();
                    };

                    // The runtime does not raise Unloading for a SIGTERM before it ends the
                    // process, so the signal is taken here and releases the wait like Ctrl+C.
                    using PosixSignalRegistration sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
                    {
                        // Cancelling suppresses the default SIGTERM termination so the cleanup
                        // after the wait still runs; the registration lasts until the else block
                        // ends.
                        context.Cancel = true;
                        exitEvent.Set();
                    });

                    // The default path is resolved against the current directory now. A --pid
                    // value replaces it exactly as given, and the same string is used later to
                    // delete the file.
                    string pidFilePath = Path.GetFullPath("Dalrilor.WebDriver.exe.pid");

                    // https://unix.stackexchange.com/questions/161200/what-file-name-extension-for-pid-files
                    if (pidFile.HasValue())
                    {
                        pidFilePath = pidFile.Value();
                    }

                    // A write failure is only reported, and the host keeps running without a PID
                    // file.
                    try
                    {
                        File.WriteAllText(pidFilePath, processId.ToString());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("An error occurred while writing the PID to file " + pidFilePath + ". " + ex.Message);
                    }

                    Console.WriteLine();
                    Console.WriteLine("Hit CTRL+C to exit");

                    exitEvent.Wait();
                    Console.WriteLine("Exiting");

                    try
                    {
                        // Exists is checked first so a file that was never written is skipped. Any
                        // other failure is reported, and shutdown continues.
                        if (File.Exists(pidFilePath))
                        {
                            File.Delete(pidFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("An error occurred while deleting the PID to file " + pidFilePath + ". " + ex.Message);
                    }
                }

                // Printed while still inside the using block, so the message appears before the
                // runner is disposed.
                Console.WriteLine("The Dalrilor WebDriver is shutting down. This can take a couple of moments.");
            }

            // Both the console path and the daemon path reach this exit code after the runner has
            // been disposed.
            return 0;
        }
    }
}
