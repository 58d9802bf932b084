/*
 * Turns the code signer's progress steps into Debug-level log messages, each with a fixed event id
 * from 1 to 8 that is named after its method. One shared instance holds the logger, which
 * CodeSignEventSources.Initialize assigns from a logger factory. Until then Logger is null and
 * every method returns without logging. Each method first calls IsEnabled, so the message template
 * and arguments reach the logger only when Debug output is on.
 */
using Dalrilor.iOS.Mach;
using Microsoft.Extensions.Logging;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// A structured logging interface for the Mach-O code signer. Every message is logged at
    /// Debug level under a fixed event id.
    /// </summary>
    internal class CodeSignEventSource
    {
        /// <summary>
        /// Gets the default instance of the code signer tracer.
        /// </summary>
        public static CodeSignEventSource Instance { get; private set; } = new CodeSignEventSource();

        /// <summary>
        /// Gets or sets the logger that is used to log the messages from this instance.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Logs the start of the first signing pass for one image. The CPU type and subtype are
        /// passed as the structured values CpuType and CpuSubType, so log sinks can filter on them.
        /// </summary>
        public void Pass1Sign(CpuType cpuType, CpuSubType cpuSubType)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(
                    LogLevel.Debug,
                    new EventId(1, nameof(this.Pass1Sign)),
                    "Signing the {CpuType} ({CpuSubType}) image: pass 1.",
                    cpuType,
                    cpuSubType);
            }
        }

        /// <summary>
        /// Mirrors Pass1Sign with event id 2, marking the second pass over the same image.
        /// </summary>
        public void Pass2Sign(CpuType cpuType, CpuSubType cpuSubType)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(
                    LogLevel.Debug,
                    new EventId(2, nameof(this.Pass2Sign)),
                    "Signing the {CpuType} ({CpuSubType}) image: pass 2.",
                    cpuType,
                    cpuSubType);
            }
        }

        public void UpdatingEntitlements()
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(
                    LogLevel.Debug,
                    new EventId(3, nameof(this.UpdatingEntitlements)),
                    "Updating the entitlements.");
            }
        }

        /// <summary>
        /// Event id 4 is written instead of the entitlements step when the image has no
        /// entitlements to keep.
        /// </summary>
        public void EntitlementsSkippedEmpty()
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(
                    LogLevel.Debug,
                    new EventId(4, nameof(this.EntitlementsSkippedEmpty)),
                    "The image has no entitlements; they are left out.");
            }
        }

        public void UpdatingCodeDirectory()
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(
                    LogLevel.Debug,
                    new EventId(5, nameof(this.UpdatingCodeDirectory)),
                    "Updating the code directories.");
            }
        }

        public void SigningCodeDirectory()
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(
                    LogLevel.Debug,
                    new EventId(6, nameof(this.SigningCodeDirectory)),
                    "Signing the code directory.");
            }
        }

        public void UpdatingRequirements()
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(
                    LogLevel.Debug,
                    new EventId(7, nameof(this.UpdatingRequirements)),
                    "Updating the requirements.");
            }
        }

        public void WritingSignatureBlob()
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(
                    LogLevel.Debug,
                    new EventId(8, nameof(this.WritingSignatureBlob)),
                    "Writing the signature into the image.");
            }
        }

        /// <summary>
        /// Returns false while no logger has been assigned, so no method dereferences a null
        /// Logger. Otherwise it defers to the logger's own level filter.
        /// </summary>
        private bool IsEnabled(LogLevel level)
        {
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
