/*
 * Holds the capability entries sent in a DTX capabilities notification as a mutable dictionary
 * keyed by fixed capability names, and exposes three of them as integer properties. Each property
 * reads through GetCapability and writes through SetCapability, so an absent key and a value of
 * zero mean the same thing. Reading a missing key yields 0, and setting 0 removes the key instead
 * of storing it.
 */
using Dalrilor.iOS.Instruments.Archives;

namespace Dalrilor.iOS.Instruments.Channels
{
    /// <summary>
    /// Represents a DTX capabilites object that exchanges
    /// parameters between the device and host (our computer).
    /// </summary>
    public class DtxCapabilities : InstrumentsMutableDictionary
    {
        private const string DtxBlockCompressionCapability = "com.apple.private.DTXBlockCompression";
        private const string DtxConnectionCapability = "com.apple.private.DTXConnection";
        private const string ProcessTerminationCallbackCapability = "com.apple.instruments.client.processcontrol.capability.terminationCallback";

        public int DtxBlockCompression
        {
            get
            {
                return this.GetCapability(DtxBlockCompressionCapability);
            }

            set
            {
                this.SetCapability(DtxBlockCompressionCapability, value);
            }
        }

        public int DtxConnection
        {
            get
            {
                return this.GetCapability(DtxConnectionCapability);
            }

            set
            {
                this.SetCapability(DtxConnectionCapability, value);
            }
        }

        public int ProcessTerminationCallback
        {
            get
            {
                return this.GetCapability(ProcessTerminationCallbackCapability);
            }

            set
            {
                this.SetCapability(ProcessTerminationCallbackCapability, value);
            }
        }

        /// <summary>
        /// A missing key reads as 0, matching the rule in SetCapability that zero is never stored.
        /// </summary>
        private int GetCapability(string name)
        {
            if (!this.ContainsKey(name))
            {
                return 0;
            }

            return (int)this[name];
        }

        private void SetCapability(string name, int value)
        {
            // Zero means absent. For example, setting DtxBlockCompression to 0 after it was 2
            // removes the key, so it is no longer sent. Setting 0 on a key that is not present
            // does nothing.
            if (value == 0 && this.ContainsKey(name))
            {
                this.Remove(name);
            }

            if (value != 0)
            {
                this[name] = value;
            }
        }
    }
}
