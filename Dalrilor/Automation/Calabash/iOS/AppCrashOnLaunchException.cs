using Dalrilor.Runtime.iOS;
using System;

namespace Dalrilor.Automation.Calabash.iOS
{

    /// <summary>
    /// The exception that is thrown if the application crashes
    /// when launched.
    /// </summary>
    [Serializable()]
    public class AppCrashOnLaunchException : Exception
    {

        public AppCrashOnLaunchException()
        {

        }

        /// <summary>
        /// Details is set only here and stays null after every other constructor; the message is
        /// the default one from Exception.
        /// </summary>
        public AppCrashOnLaunchException(CrashReportDetails details) : this()
        {
            // Null is rejected so an exception built from details always carries them.
            if (details == null)
            {
                throw new ArgumentNullException(nameof(details));
            }

            this.Details = details;
        }

        public AppCrashOnLaunchException(string message) : base(message)
        {

        }

        public AppCrashOnLaunchException(string message, Exception inner) : base(message, inner)
        {

        }

        protected AppCrashOnLaunchException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gets more information about the crash on the device.
        /// </summary>
        public CrashReportDetails Details { get; private set; }
    }
}
