using SharpAdbClient;
using System;
using System.Linq;
using System.Text;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Receives messages from an <see cref="AndroidDevice"/>. Not seen as part of any public
    /// API.
    /// </summary>
    internal class ShellOutputReceiver : IShellOutputReceiver
    {
        /// <summary>
        /// Stores the output of the command.
        /// </summary>
        private StringBuilder builder;

        /// <summary>
        /// A function to be called when an output is received from the device.
        /// </summary>
        private Action<string> callBack;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShellOutputReceiver"/> class.
        /// </summary>
        public ShellOutputReceiver()
        {
            this.builder = new StringBuilder();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShellOutputReceiver"/> class.
        /// </summary>
        /// <param name="callBack">A function that is called when
        /// the device generates an output.</param>
        public ShellOutputReceiver(Action<string> callBack)
            : this()
        {
            this.callBack = callBack;
        }

        /// <summary>
        /// Gets a value indicating whether the operation was cancelled. Always <c>false</c>.
        /// </summary>
        public bool IsCancelled
        {
            // Never cancels, so the command runs until the device ends it.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the receiver should attempt to recognize
        /// error message and react on. Always <c>false</c>.
        /// </summary>
        public bool ParsesErrors
        {
            get { return false; }
        }

        /// <summary>
        /// Adds a line to the list of received output.
        /// </summary>
        /// <param name="line">The line to add.</param>
        public void AddOutput(string line)
        {
            // The callback runs before the line is buffered, on the thread that delivers output.
            // If it throws, the line is missing from ToString.
            if (this.callBack != null)
            {
                this.callBack(line);
            }

            // AppendLine adds Environment.NewLine after each line. ToString therefore ends with a
            // newline whenever any output arrived and is empty when none did.
            this.builder.AppendLine(line);
        }

        /// <summary>
        /// Signals that the command has ended.
        /// </summary>
        public void Flush()
        {
        }

        /// <summary>
        /// Returns a <see cref="string"/> representing the output received from the device.
        /// </summary>
        /// <returns>A <see cref="string"/> representing the output received from the device.</returns>
        public override string ToString()
        {
            return this.builder.ToString();
        }
    }
}
