using PInvoke;
using Dalrilor.Common.Unix;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static PInvoke.Kernel32;
using static PInvoke.Shell32;

namespace Dalrilor.Common
{
    /// <summary>
    /// Provides a generic API used for launching executables.
    /// </summary>
    public class ProcessExecutor
    {
        /// <summary>
        /// Each of the two events is set when its redirected stream delivers the null end-of-stream
        /// line. The Exited handlers wait on both so that output is complete before the exit code
        /// is reported.
        /// </summary>
        private readonly ManualResetEventSlim standardOutputCompleted = new ManualResetEventSlim();

        private readonly ManualResetEventSlim standardErrorCompleted = new ManualResetEventSlim();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessExecutor"/> class.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="arguments">The arguments.</param>
        public ProcessExecutor(string fileName, string[] arguments)
            : this(fileName, arguments, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessExecutor"/> class.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="targetSession">
        /// The target process whose session should be used when creating the new process.
        /// If <see cref="targetSession"/> is <c>null</c>, then the process will be created
        /// in the current session.
        /// </param>
        public ProcessExecutor(string fileName, string[] arguments, Process targetSession)
            : this(fileName, string.Join(" ", arguments), targetSession)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessExecutor"/> class.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="arguments">The arguments.</param>
        public ProcessExecutor(string fileName, string arguments)
            : this(fileName, arguments, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessExecutor"/> class.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="targetSession">
        /// The target process whose session should be used when creating the new process.
        /// If <see cref="targetSession"/> is <c>null</c>, then the process will be created
        /// in the current session.
        /// </param>
        public ProcessExecutor(string fileName, string arguments, Process targetSession)
        {
            // This logs at construction, even if Start is never called or later fails the file
            // check.
            ProcessExecutorEventSource.Instance.Initialize(fileName, arguments);
            this.FileName = fileName;
            this.Arguments = arguments;
            this.TargetSession = targetSession;
        }

        /// <summary>
        /// Fires when the error data is received.
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> ErrorDataReceived;

        /// <summary>
        /// Fires when the output data is received.
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> OutputDataReceived;

        /// <summary>
        /// Gets the target process whose session is used when creating new processes.
        /// </summary>
        public Process TargetSession
        {
            get; private set;
        }

        /// <summary>
        /// Gets the <see cref="Process"/> that's wrapped by this <see cref="ProcessExecutor"/>
        /// instance.
        /// </summary>
        public Process Process
        {
            get; private set;
        }

        /// <summary>
        /// Gets or sets the file name of the <see cref="Process"/> that's wrapped by
        /// this <see cref="ProcessExecutor"/> instance.
        /// </summary>
        public string FileName
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the command-line argument.
        /// </summary>
        public string Arguments
        {
            get; set;
        }

        /// <summary>
        /// Gets the standard output of the underlying process.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The standard output may be partial if the process is still running.
        /// </para>
        /// </remarks>
        public StringBuilder StandardOutput
        {
            get; private set;
        }

        /// <summary>
        /// Gets the standard error of the underlying process.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The standard output may be partial if the process is still running.
        /// </para>
        /// </remarks>
        public StringBuilder StandardError
        {
            get; private set;
        }

        /// <summary>
        /// Parses command line arguments into an array of strings.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <returns>The arguments.</returns>
        public static string[] CommandLineToArgs(string commandLine)
        {
            // A null command line yields an empty array. An empty string still goes to the
            // platform splitter.
            if (commandLine == null)
            {
                return Array.Empty<string>();
            }

            // Windows uses the shell's CommandLineToArgvW rules, and other platforms use
            // CommandLineParser, so the same string can split differently.
            if (OperatingSystem.IsWindows())
            {
                return CommandLineToArgsWin(commandLine);
            }
            else
            {
                return CommandLineParser.SplitCommandLine(commandLine).ToArray();
            }
        }

        /// <summary>
        /// Starts the process.
        /// </summary>
        /// <param name="tcs">
        /// An optional <see cref="TaskCompletionSource{TResult}"/> that will complete with the exit code
        /// when the process has exited.
        /// </param>
        public void Start(TaskCompletionSource<int> tcs = null)
        {
            // Fresh builders on every Start drop output from a previous run. They are set before
            // the file check, so they are non-null even when Start throws.
            this.StandardError = new StringBuilder();
            this.StandardOutput = new StringBuilder();
            this.standardErrorCompleted.Reset();
            this.standardOutputCompleted.Reset();

            // File.Exists resolves a relative name against the current directory. A bare program
            // name reachable only through PATH is rejected here.
            if (!System.IO.File.Exists(this.FileName))
            {
                throw new FileNotFoundException($"Cannot launch \'{this.FileName}\' because the file does not exist", this.FileName);
            }

            if (!OperatingSystem.IsWindows())
            {
                // Make sure the file is flagged as executable, but only on non-windows systems.
                UnixFile.EnsureExecutable(this.FileName);
            }

            var psi = new ProcessStartInfo(this.FileName, this.Arguments);
            // Redirecting the standard streams requires UseShellExecute false; otherwise
            // Process.Start throws InvalidOperationException.
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            // The child's standard input is a pipe the caller can write through
            // Process.StandardInput, not the console.
            psi.RedirectStandardInput = true;

            // WorkingDirectory is left empty, so the child inherits the current directory.
            ProcessExecutorEventSource.Instance.StartProcess(psi.FileName, psi.Arguments, psi.WorkingDirectory, psi.EnvironmentVariables);

            if (this.MustSwitchContext())
            {
                // The derived class returns a process that is already started, so the Exited
                // handler below is attached after launch.
                this.Process = this.CreateProcessInSameSession(psi);

                if (tcs != null)
                {
                    // Without EnableRaisingEvents the Exited event never fires and the task never
                    // completes.
                    this.Process.EnableRaisingEvents = true;
                    this.Process.Exited += (object sender, EventArgs args) =>
                    {
                        // Exited can fire before the last asynchronous lines arrive. Waiting for
                        // both end markers makes StandardOutput and StandardError complete when
                        // the awaiting caller reads them.
                        this.standardErrorCompleted.Wait();
                        this.standardOutputCompleted.Wait();
                        // SetResult throws if the task is already completed, so each Start needs
                        // its own TaskCompletionSource.
                        tcs.SetResult(this.Process.ExitCode);
                        ProcessExecutorEventSource.Instance.ProcessExited(this.Process.Id, this.Process.ExitCode);
                    };
                }

                this.Process.OutputDataReceived += this.OnOutputDataReceived;
                this.Process.ErrorDataReceived += this.OnErrorDataReceived;
                this.Process.BeginOutputReadLine();
                this.Process.BeginErrorReadLine();
            }
            else
            {
                this.Process = new Process
                {
                    StartInfo = psi,
                };

                if (tcs != null)
                {
                    this.Process.EnableRaisingEvents = true;
                    this.Process.Exited += (object sender, EventArgs args) =>
                    {
                        this.standardErrorCompleted.Wait();
                        this.standardOutputCompleted.Wait();
                        tcs.SetResult(this.Process.ExitCode);
                        ProcessExecutorEventSource.Instance.ProcessExited(this.Process.Id, this.Process.ExitCode);
                    };
                }

                // The handlers are attached before Start. BeginOutputReadLine and
                // BeginErrorReadLine throw if called before the process has started, so they come
                // after it.
                this.Process.OutputDataReceived += this.OnOutputDataReceived;
                this.Process.ErrorDataReceived += this.OnErrorDataReceived;

                this.Process.Start();
                this.Process.BeginOutputReadLine();
                this.Process.BeginErrorReadLine();
            }
        }

        /// <summary>
        /// Runs the process and waits for it to exit.
        /// </summary>
        /// <returns>The exit code of the process.</returns>
        public int Run()
        {
            // Result blocks the calling thread, and a fault in the task surfaces wrapped in an
            // AggregateException.
            return this.RunAsync().Result;
        }

        /// <summary>
        /// Runs the process asynchronously.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation and returns the exit code of the process.
        /// </returns>
        public Task<int> RunAsync()
        {
            var tcs = new TaskCompletionSource<int>();
            // RunAsync is not an async method, so exceptions from Start, such as
            // FileNotFoundException, are thrown directly instead of through the returned task.
            this.Start(tcs);

            return tcs.Task;
        }

        /// <summary>
        /// Determines whether the process should switch contexts.
        /// </summary>
        /// <returns><c>true</c> if the process should switch contexts; otherwise, <c>false</c>.</returns>
        /// <remarks>
        /// <para>
        /// A derived class may have to create the process in the same session as the
        /// target process. This method determines whether or not to do so.
        /// </para>
        /// <para>
        /// By default, this method returns <c>false</c>.
        /// </para>
        /// </remarks>
        protected virtual bool MustSwitchContext()
        {
            // In the normal process, we don't have to do this - we can create a process directly
            return false;
        }

        /// <summary>
        /// Creates a process using a process start info structure in the same session
        /// as the target session.
        /// </summary>
        /// <param name="psi">The <see cref="ProcessStartInfo"/> that defines the process.</param>
        /// <returns>The process.</returns>
        /// <remarks>
        /// <para>
        /// By default, this method calls <see cref="Process.Start(ProcessStartInfo)"/>.
        /// </para>
        /// </remarks>
        protected virtual Process CreateProcessInSameSession(ProcessStartInfo psi)
        {
            return Process.Start(psi);
        }

        /// <summary>
        /// Windows only. Splits a command line using the Windows shell.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <returns>The arguments.</returns>
        private static unsafe string[] CommandLineToArgsWin(string commandLine)
        {
            // The returned array and all of its strings come from one allocation, so the single
            // free in finally releases them all. FreeHGlobal maps to LocalFree on Windows.
            char** argv = CommandLineToArgvW(commandLine, out int argc);
            if (argv == null)
            {
                // The parameterless Win32Exception takes the last Win32 error code from the failed
                // call.
                throw new Win32Exception();
            }

            try
            {
                var args = new string[argc];
                for (var i = 0; i < args.Length; ++i)
                {
                    // Each null-terminated string is copied into a managed string before the
                    // buffer is freed.
                    args[i] = new string(argv[i]);
                }

                return args;
            }
            finally
            {
                Marshal.FreeHGlobal((IntPtr)argv);
            }
        }

        private void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Every standard error line is logged at Error level, including the final null marker.
            ProcessExecutorEventSource.Instance.ErrorOutputReceived(this.Process.Id, e.Data);

            // A null Data marks the end of the stream. Subscribers still receive it, and
            // AppendLine(null) adds only a line break.
            if (e.Data == null)
            {
                this.standardErrorCompleted.Set();
            }

            if (this.ErrorDataReceived != null)
            {
                // Subscribers run on the stream-reading thread, before the line is appended to
                // StandardError.
                this.ErrorDataReceived(sender, e);
            }

            this.StandardError.AppendLine(e.Data);
        }

        private void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            ProcessExecutorEventSource.Instance.StandardOutputReceived(this.Process.Id, e.Data);

            if (e.Data == null)
            {
                this.standardOutputCompleted.Set();
            }

            if (this.OutputDataReceived != null)
            {
                // Subscribers run on the stream-reading thread, before the line is appended to
                // StandardOutput.
                this.OutputDataReceived(sender, e);
            }

            this.StandardOutput.AppendLine(e.Data);
        }
    }
}
