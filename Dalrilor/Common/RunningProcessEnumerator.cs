using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Dalrilor.Common
{
    /// <summary>
    /// Lists the processes running on this machine through <see cref="Process"/>. On Linux, the
    /// command line of a process is read from <c>/proc/&lt;pid&gt;/cmdline</c>; elsewhere it is
    /// <see langword="null"/>.
    /// </summary>
    public class RunningProcessEnumerator : IRunningProcessEnumerator
    {
        /// <summary>
        /// Gets the shared instance of the <see cref="RunningProcessEnumerator"/> class.
        /// </summary>
        public static RunningProcessEnumerator Instance { get; } = new RunningProcessEnumerator();

        /// <inheritdoc/>
        public IEnumerable<RunningProcess> List(string name)
        {
            foreach (var process in Process.GetProcessesByName(name))
            {
                using (process)
                {
                    yield return new RunningProcess() { ProcessId = process.Id, Name = name, CommandLine = GetCommandLine(process.Id) };
                }
            }
        }

        /// <summary>
        /// Reads the arguments of a process, which <c>/proc</c> separates by NUL characters, as one
        /// command line which <see cref="ProcessExecutor.CommandLineToArgs(string)"/> splits again.
        /// </summary>
        private static string GetCommandLine(int processId)
        {
            string path = $"/proc/{processId}/cmdline";

            try
            {
                if (!OperatingSystem.IsLinux() || !File.Exists(path))
                {
                    return null;
                }

                var arguments = File.ReadAllText(path).Split('\0', StringSplitOptions.RemoveEmptyEntries);
                return string.Join(" ", arguments.Select(a => a.Contains(' ') ? $"\"{a}\"" : a));
            }
            catch (IOException)
            {
                // The process exited while it was read.
                return null;
            }
        }
    }
}
