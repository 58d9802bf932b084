namespace Dalrilor.Devices.iOS.XcuiTest
{
    using Dalrilor.Devices.iOS.Instruments;
    using System.Collections.Generic;

    /// <summary>
    /// A keyed dictionary that holds the feature flags the development tool reports, stored as a
    /// nested dictionary under "capabilities-dictionary".
    /// </summary>
    internal class XCTCapabilities : Dictionary<string, object>, IClassInformation, ISecureCoding, IDirectSerialization
    {
        public XCTCapabilities()
        {
            this.Capabilities = new Dictionary<string, object>();
        }

        /// <summary>
        /// Wraps an unarchived dictionary as it stands; unlike the parameterless constructor it
        /// never adds "capabilities-dictionary", so Capabilities throws if that key is absent.
        /// </summary>
        public XCTCapabilities(Dictionary<string, object> dictionary)
            : base(dictionary)
        {
        }

        public Dictionary<string, object> Capabilities
        {
            get
            {
                // The setter stores an InstrumentsDictionary, so this cast relies on that type
                // deriving from Dictionary<string, object>.
                return (Dictionary<string, object>)this["capabilities-dictionary"];
            }

            private set
            {
                this["capabilities-dictionary"] = new InstrumentsDictionary(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the capability to capture a test time-out information is supported.
        /// </summary>
        public bool TestTimeout
        {
            get
            {
                return this.GetCapability("test timeout capability");
            }

            set
            {
                this.SetCapability("test timeout capability", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the capability to skip tests is supported.
        /// </summary>
        public bool SkippedTest
        {
            get
            {
                return this.GetCapability("skipped test capability");
            }

            set
            {
                this.SetCapability("skipped test capability", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the capability to capture test issues as <see langword="XCTIssue"/> objects is supported.
        /// </summary>
        public bool XCTissue
        {
            get
            {
                return this.GetCapability("XCTIssue capability");
            }

            set
            {
                this.SetCapability("XCTIssue capability", value);
            }
        }

        public IEnumerable<string> ClassNames
        {
            get
            {
                return new string[] { "XCTCapabilities", "NSObject" };
            }
        }

        private bool GetCapability(string capabilityName)
        {
            if (!this.Capabilities.ContainsKey(capabilityName))
            {
                return false;
            }

            // A flag that is present is read as an int, so a stored value of any other boxed type
            // makes this cast throw.
            return (int)this.Capabilities[capabilityName] != 0;
        }

        /// <summary>
        /// A disabled flag is removed instead of being stored as 0, so the archived dictionary
        /// lists only the supported features.
        /// </summary>
        private void SetCapability(string capabilityName, bool isEnabled)
        {
            if (isEnabled)
            {
                this.Capabilities[capabilityName] = 1;
            }
            else if (this.Capabilities.ContainsKey(capabilityName))
            {
                this.Capabilities.Remove(capabilityName);
            }
        }
    }
}
