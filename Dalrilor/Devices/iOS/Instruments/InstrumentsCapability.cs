namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Capability and service identifiers exchanged with the device's instruments server; they must
    /// match exactly.
    /// </summary>
    public static class InstrumentsCapability
    {
        public const string InlineCapabilities = "com.apple.dt.Instruments.inlineCapabilities";

        public const string VMTracking = "com.apple.dt.services.capabilities.vmtracking";

        public const string WatchProcessControl = "com.apple.dt.Xcode.WatchProcessControl";

        public const string ResourceControl = "com.apple.xcode.resource-control";

        public const string UIAutomation = "com.apple.instruments.UIAutomation";

        public const string DTXBlockCompression = "com.apple.private.DTXBlockCompression";

        public const string DTXConnection = "com.apple.private.DTXConnection";

        /// <summary>
        /// Keys describing the target device's hardware and timebase.
        /// </summary>
        public static class Target
        {
            public const string Ios = "com.apple.instruments.target.ios";

            public const string LogicalCpus = "com.apple.instruments.target.logical-cpus";

            /// <summary>
            /// Numerator and denominator of the timebase ratio; both are needed to convert ticks.
            /// </summary>
            public const string MtbDenom = "com.apple.instruments.target.mtb.denom";

            public const string MtbNumer = "com.apple.instruments.target.mtb.numer";

            public const string PhysicalCpus = "com.apple.instruments.target.physical-cpus";

            public const string UserPageSize = "com.apple.instruments.target.user-page-size";
        }

        /// <summary>
        /// Data provider identifiers for debug gauges.
        /// </summary>
        public static class DebugGauge
        {
            public const string Energy = "com.apple.xcode.debug-gauge-data-providers.Energy";

            public const string NetworkStatistics = "com.apple.xcode.debug-gauge-data-providers.NetworkStatistics";

            public const string ProcInfo = "com.apple.xcode.debug-gauge-data-providers.procinfo";

            public const string Resources = "com.apple.xcode.debug-gauge-data-providers.resources";

            public const string SceneKit = "com.apple.xcode.debug-gauge-data-providers.SceneKit";

            public const string SpriteKit = "com.apple.xcode.debug-gauge-data-providers.SpriteKit";
        }

        /// <summary>
        /// Service names for channels on the instruments server.
        /// </summary>
        public static class Services
        {
            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string Activity = "com.apple.instruments.server.services.activity";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string ActivityTraceTap = "com.apple.instruments.server.services.activitytracetap";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string Assets = "com.apple.instruments.server.services.assets";

            /// <summary>
            /// Control the condition of the device itself.
            /// </summary>
            public const string ConditionInducer = "com.apple.instruments.server.services.ConditionInducer";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string CoreProfileSessionTap = "com.apple.instruments.server.services.coreprofilesessiontap";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string CoreSampling = "com.apple.instruments.server.services.coresampling";

            /// <summary>
            /// Application metadata.
            /// </summary>
            public const string ApplicationListing = "com.apple.instruments.server.services.device.applictionListing";

            /// <summary>
            /// Node: CFMutableArray<br />
            /// Argument: __NSCFString<br />
            /// Returns: __NSCFDictionary<br />
            /// Gets the keys of a Core Foundation property list dictionary at a given tree path. The return value will be a flat array of keys when no tree path will be provided (or it is the empty array).
            /// Examples:
            /// <code>getKeysOfCFPropertyList(@[@"key1"]) will return @[@"somevalue"]<br />
            /// getKeysOfCFPropertyList(@[@"key1", @"key2"]) will return @[@"key2a", @"key2b", @"key2c"] (a subset of the represented list)<br />
            /// getKeysOfCFPropertyList(@[]) will return the top level keys of dictionary.</code>
            /// </summary>
            public const string XpcControl = "com.apple.instruments.server.services.device.xpccontrol";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string DeviceInfo = "com.apple.instruments.server.services.deviceinfo";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string FileTransfer = "com.apple.instruments.server.services.filetransfer";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string FileSystemUsage = "com.apple.instruments.server.services.fsusage";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string Gpu = "com.apple.instruments.server.services.gpu";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string CoreAnimation = "com.apple.instruments.server.services.graphics.coreanimation";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string OpenGL = "com.apple.instruments.server.services.graphics.opengl";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string OpenGLESAnalyzer = "com.apple.instruments.server.services.graphics.openglesanalyzer";

            /// <summary>
            /// Monitor middleware notifications.
            /// </summary>
            public const string MobileNotifications = "com.apple.instruments.server.services.mobilenotifications";

            /// <summary>
            /// Monitor network usage.
            /// </summary>
            public const string Networking = "com.apple.instruments.server.services.networking";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string ObjectAlloc = "com.apple.instruments.server.services.objectalloc";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string Power = "com.apple.instruments.server.services.power";

            /// <summary>
            /// Kill or start apps on remote device.<br />
            /// Selector: pid_t launchProcessWithBundleIdentifier(NSString *bundleIdentifier, NSString *appPath, NSDictionary *args, NSDictionary *kwargs)<br />
            /// Send SIGKILL to process.<br />
            /// Selector: BOOL killPid(NSNumber *pid);<br />
            /// Send SIGSTOP to process.<br />
            /// Selector: BOOL suspendPid(pid_t pid);<br />
            /// Send SIGCONT to process.<br />
            /// Selector: BOOL unsuspendPid(pid_t pid);<br />
            /// List running processes.<br />
            /// Selector: NSArray* runningProcesses();
            /// </summary>
            public const string ProcessControl = "com.apple.instruments.server.services.processcontrol";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string RemoteLeaks = "com.apple.instruments.server.services.remoteleaks";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string Sampling = "com.apple.instruments.server.services.sampling";

            /// <summary>
            /// Take a screenshot.
            /// </summary>
            public const string Screenshot = "com.apple.instruments.server.services.screenshot";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string SysMonTap = "com.apple.instruments.server.services.sysmontap";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string VmTracking = "com.apple.instruments.server.services.vmtracking";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string Ultraviolet = "com.apple.instruments.server.services.ultraviolet";

            /// <summary>
            /// No associated plist or methodname.
            /// </summary>
            public const string Wireless = "com.apple.instruments.server.services.wireless";
        }
    }
}
