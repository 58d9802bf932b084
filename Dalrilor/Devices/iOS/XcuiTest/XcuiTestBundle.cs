/*
 * Finds XCTest parts in an app package: the single framework bundle with AppId
 * com.apple.dt.XCTest, wrapped in an XcuiTestFrameworkBundle, and the plugin bundles whose root
 * ends in .xctest/.
 */
namespace Dalrilor.Devices.iOS.XcuiTest
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dalrilor.iOS.Apps;

    public class XcuiTestBundle
    {
        private IIpaPackage package;

        public XcuiTestBundle(IIpaPackage package)
        {
            this.package = package ?? throw new ArgumentNullException(nameof(package));
        }

        public XcuiTestFrameworkBundle GetXCTestFramework()
        {
            // SingleOrDefault throws if two bundles match, and yields null when none does.
            var xcTestBundle = this.package.GetFrameworkBundles().SingleOrDefault(b => b.AppId == "com.apple.dt.XCTest");

            if (xcTestBundle == null)
            {
                return null;
            }

            return new XcuiTestFrameworkBundle(xcTestBundle);
        }

        public IEnumerable<IPluginBundle> GetXCTests()
        {
            // The root must end with the trailing slash to match; ToArray fixes the result at call
            // time.
            return this.package.GetPluginBundles()
                .Where(p => p.Root.EndsWith(".xctest/"))
                .ToArray();
        }
    }
}
