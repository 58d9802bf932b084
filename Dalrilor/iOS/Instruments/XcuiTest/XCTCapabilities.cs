using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// Represents the capabilities of an XCTest client.
    /// </summary>
    public class XCTCapabilities : Dictionary<string, object>, Dalrilor.iOS.Instruments.Archives.IClassInformation, Dalrilor.iOS.Instruments.Archives.ISecureCoding, Dalrilor.iOS.Instruments.Archives.IDirectSerialization
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XCTCapabilities"/> class.
        /// </summary>
        public XCTCapabilities()
        {
            // Stores a new wrapped dictionary under the capabilities key so the getters can cast
            // it back.
            this.Capabilities = new Dictionary<string, object>();
        }

        /// <summary>
        /// This constructor adds no capabilities key, so capability accessors throw unless the
        /// source dictionary already has one.
        /// </summary>
        public XCTCapabilities(Dictionary<string, object> dictionary)
            : base(dictionary)
        {
        }

        /// <summary>
        /// Gets the capabilities as a <see cref="Dictionary{TKey, TValue}"/>.
        /// </summary>
        public Dictionary<string, object> Capabilities
        {
            get
            {
                // Works only while the stored value is a Dictionary of string to object or derives
                // from one, as the private setter's wrapper must.
                return (Dictionary<string, object>)this["capabilities-dictionary"];
            }
            private set
            {
                this["capabilities-dictionary"] = new Dalrilor.iOS.Instruments.Archives.InstrumentsDictionary(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the connection to the test automation
        /// process supports the 'test timeout' capability.
        /// </summary>
        /// <remarks>
        /// See <see href="https://opensource.apple.com/source/XcodeServerSDK/XcodeServerSDK-10/PrivateFrameworks/XCTest.framework/Versions/A/Headers/XCTContext.h.auto.html"/>
        /// </remarks>
        public bool TestTimeout
        {
            get { return this.GetCapability("test timeout capability"); }
            set { this.SetCapability("test timeout capability", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the connection to the test automation
        /// process supports the 'skipped test' capabilty.
        /// </summary>
        /// <remarks>
        /// See <see href="https://opensource.apple.com/source/XcodeServerSDK/XcodeServerSDK-10/PrivateFrameworks/XCTest.framework/Versions/A/Headers/XCTContext.h.auto.html"/>
        /// </remarks>
        public bool SkippedTest
        {
            get { return this.GetCapability("skipped test capability"); }
            set { this.SetCapability("skipped test capability", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the connection to the test automation
        /// process supports the 'XCTIssue' capability.
        /// </summary>
        /// <remarks>
        /// See <see href="https://opensource.apple.com/source/XcodeServerSDK/XcodeServerSDK-10/PrivateFrameworks/XCTest.framework/Versions/A/Headers/XCTContext.h.auto.html"/>
        /// </remarks>
        public bool XCTissue
        {
            get { return this.GetCapability("XCTIssue capability"); }
            set { this.SetCapability("XCTIssue capability", value); }
        }

        /// <summary>
        /// Class names reported for archiving, most specific first.
        /// </summary>
        public IEnumerable<string> ClassNames
        {
            get => new string[]
            {
                "XCTCapabilities", // .NET name
                "NSObject",
            };
        }

        private bool GetCapability(string capabilityName)
        {
            if (!this.Capabilities.ContainsKey(capabilityName))
            {
                return false;
            }

            // Stored flags must be boxed ints; a present key with another numeric type throws on
            // unboxing.
            return ((int)this.Capabilities[capabilityName]) != 0;
        }

        private void SetCapability(string capabilityName, bool isEnabled)
        {
            // Enabling stores 1; disabling removes the key instead of storing 0, so only enabled
            // capabilities are ever present.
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
