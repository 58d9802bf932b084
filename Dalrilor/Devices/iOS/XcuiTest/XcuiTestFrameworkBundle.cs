/*
 * Reads version details from an XCUITest framework bundle: its version.plist and the Xcode build
 * from its developer properties. From that Xcode version it picks the test configuration format.
 * Every property access reads or parses again, and nothing is cached.
 */
namespace Dalrilor.Devices.iOS.XcuiTest
{
    using System;
    using Dalrilor.iOS.Apps;
    using Dalrilor.iOS.Instruments.XcuiTest;

    public class XcuiTestFrameworkBundle
    {
        private readonly IFrameworkBundle frameworkBundle;

        public XcuiTestFrameworkBundle(IFrameworkBundle frameworkBundle)
        {
            this.frameworkBundle = frameworkBundle ?? throw new ArgumentNullException(nameof(frameworkBundle));
        }

        public XcuiTestBundleVersionPropertyList FrameworkVersion
        {
            get
            {
                // The stream is disposed when the getter returns, so the property list is built
                // from it at once.
                using (var stream = this.frameworkBundle.OpenFile("version.plist", Common.Zip.EntryOpenOptions.AutoDecompress))
                {
                    return new XcuiTestBundleVersionPropertyList(stream, true);
                }
            }
        }

        public AppleVersion XcodeVersion
        {
            get
            {
                return AppleVersion.Parse(this.frameworkBundle.DeveloperProperties.XCodeBuild);
            }
        }

        public XctestConfigurationFormat ConfigurationFormat
        {
            get
            {
                // An Xcode major of 9 gives Version1; a major of 10 or later gives Version2.
                return this.XcodeVersion.Major < 10
                    ? XctestConfigurationFormat.Version1
                    : XctestConfigurationFormat.Version2;
            }
        }
    }
}
