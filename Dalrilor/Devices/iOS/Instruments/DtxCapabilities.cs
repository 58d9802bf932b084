using System.Collections.Generic;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// A list of capabilities as defined by the device. This object is serialized
    /// to an <see cref="NSDictionary"/>.
    /// </summary>
    internal class DtxCapabilities : InstrumentsMutableDictionary
    {
        /// <summary>
        /// The name of the parameter which controls whether the device should compress
        /// message contents.
        /// </summary>
        private const string DtxBlockCompressionCapability = "com.apple.private.DTXBlockCompression";

        /// <summary>
        /// The name of the parameter which controls which version of DTX should be used
        /// to talk to the device.
        /// </summary>
        private const string DtxConnectionCapability = "com.apple.private.DTXConnection";

        /// <summary>
        /// The name of the parameter which controls whether or not the device should
        /// notify us when it kills processes.
        /// </summary>
        private const string ProcessTerminationCallbackCapability = "com.apple.instruments.client.processcontrol.capability.terminationCallback";

        /// <summary>
        /// Gets or sets the value of the Dtx Block Compression capability
        /// </summary>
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

        /// <summary>
        /// Gets or sets the value of the Dtx Connection capability.
        /// </summary>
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

        /// <summary>
        /// Gets or sets the value of the Process Termination Callback.
        /// </summary>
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
        /// Gets the value of the specified capability.
        /// </summary>
        /// <param name="name">
        /// The name of the capability.
        /// </param>
        /// <returns>
        /// If the capability was previously set, an integer representing the value of
        /// the capability. Otherwise, <c>0</c>.
        /// </returns>
        private int GetCapability(string name)
        {
            if (!this.ContainsKey(name))
            {
                return 0;
            }

            // This cast assumes the stored value is a boxed int. A value of another numeric type
            // throws InvalidCastException.
            return (int)this[name];
        }

        /// <summary>
        /// Sets the value of the specified capability.
        /// </summary>
        /// <param name="name">
        /// The name of the capability.
        /// </param>
        /// <param name="value">
        /// The value of the capability.
        /// </param>
        private void SetCapability(string name, int value)
        {
            // If the capability is set to false, remove it from the capabilities list.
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
