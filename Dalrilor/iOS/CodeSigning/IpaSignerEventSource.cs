/*
 * Reports why two IPA packages were judged unequal, or why a target package failed its signing
 * checks, as Information-level log entries with fixed event ids 1 to 9. Callers normally use the
 * shared Instance and attach an ILogger through Logger; until one is set, every method returns
 * without logging. Each method first calls IsEnabled, which also applies the logger's own level
 * filter, so nothing is formatted when Information is disabled. Ids 1 to 4 describe differences
 * between two packages; ids 5 to 9 describe a target package whose profile, signatures or Dalrilor
 * dylib are not what was expected.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// A structured logging interface for the IPA code signer.
    /// </summary>
    internal class IpaSignerEventSource 
    {
        /// <summary>
        /// Gets the default instance of the IPA code signer tracer.
        /// </summary>
        public static IpaSignerEventSource Instance { get; private set; } = new IpaSignerEventSource();

        /// <summary>
        /// Gets or sets the logger that is used to log the messages from this instance.
        /// </summary>
        public ILogger? Logger { get; set; }

        public void FilesMismatch()
        {
            // The check also guarantees Logger is non-null, which the null-forgiving operator on
            // the following call relies on.
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger!.Log(
                    LogLevel.Information,
                    new EventId(1, nameof(this.FilesMismatch)),
                    "The two IPA packages are not equal. The files in the package do not match.");
            }
        }

        public void ExecutableMismatch()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger!.Log(
                    LogLevel.Information,
                    new EventId(2, nameof(this.ExecutableMismatch)),
                    "The two IPA packages are not equal. The data section in the executables do not match.");
            }
        }

        public void DylibMismatch()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger!.Log(
                    LogLevel.Information,
                    new EventId(3, nameof(this.DylibMismatch)),
                    "The two IPA packages are not equal. The packages contain different dylib files.");
            }
        }
        /// <summary>
        /// The dylib name fills the {0} placeholder of the message template, so the logger records
        /// it as a structured value as well as in the text.
        /// </summary>
        public void DylibHashMismatch(string dylib)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger!.Log(
                    LogLevel.Information,
                    new EventId(4, nameof(this.DylibHashMismatch)),
                    "The two IPA packages are not equal. The dylib file {0} is different in both packages.",
                    dylib);
            }
        }

        public void ProfileMismatch()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger!.Log(
                    LogLevel.Information,
                    new EventId(5, nameof(this.ProfileMismatch)),
                    "The target IPA package was not signed correctly. The provisioning profile is not the target provisioning profile.");
            }
        }

        public void ExecutableSignatureMismatch()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger!.Log(
                    LogLevel.Information,
                    new EventId(6, nameof(this.ExecutableSignatureMismatch)),
                    "The target IPA package was not signed correctly. The executable is not signed with the target certificate.");
            }
        }

        /// <summary>
        /// Like id 4, this event takes the offending dylib name as its single template argument;
        /// the other seven events take no arguments.
        /// </summary>
        public void DylibSignatureMismatch(string dylib)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger!.Log(
                    LogLevel.Information,
                    new EventId(7, nameof(this.DylibSignatureMismatch)),
                    "The target IPA package was not signed correctly. The dylib {0} is not signed with the target certificate.",
                    dylib);
            }
        }

        public void DalrilorDylibMissing()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger!.Log(
                    LogLevel.Information,
                    new EventId(8, nameof(this.DalrilorDylibMissing)),
                    "The target IPA package was not signed correctly. The Dalrilor dylib is not present in the package.");
            }
        }

        /// <summary>
        /// Logged when the Dalrilor dylib is present but differs from the expected one; a dylib that
        /// is absent logs id 8 instead.
        /// </summary>
        public void DalrilorDylibHashMismatch()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger!.Log(
                    LogLevel.Information,
                    new EventId(9, nameof(this.DalrilorDylibHashMismatch)),
                    "The target IPA package was not signed correctly. The Dalrilor dylib in the package does not match the dylib specified.");
            }
        }

        /// <summary>
        /// Returns false when no logger is attached, so a null Logger silences every event instead
        /// of causing a NullReferenceException.
        /// </summary>
        private bool IsEnabled(LogLevel level)
        {
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
