using Dalrilor.iOS.Instruments.Archives;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// Represents an .xctestconfiguration file.
    /// </summary>
    public class XctestConfiguration : Dictionary<string, object>, ISecureCoding, ICustomSorting, IClassInformation, IPreserializeValues
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XctestConfiguration"/>.
        /// </summary>
        /// <param name="dictionary">
        /// The properties of the .xctestconfiguration file.
        /// </param>
        public XctestConfiguration(Dictionary<string, object> dictionary)
            : this(dictionary ?? throw new ArgumentNullException(nameof(dictionary)), dictionary?.ContainsKey("formatVersion") == true ? (XctestConfigurationFormat)dictionary["formatVersion"] : XctestConfigurationFormat.Version1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XctestConfiguration"/>.
        /// </summary>
        /// <param name="dictionary">
        /// The properties of the .xctestconfiguration file.
        /// </param>
        /// <param name="formatVersion">
        /// The format version of the .xctestconfiguration file.
        /// </param>
        public XctestConfiguration(Dictionary<string, object> dictionary, XctestConfigurationFormat formatVersion)
        {
            // Set the default values as described in
            // https://developer.apple.com/documentation/xctest/xctestconfiguration/2803310-init
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            // Copying the caller's entries first means the defaults below only fill keys that are
            // absent and never overwrite a supplied value. Duplicates cannot arise because the
            // source is itself a dictionary.
            foreach (KeyValuePair<string, object> kvp in dictionary)
            {
                this.Add(kvp.Key, kvp.Value);
            }

            // Only Version1 and Version2 get defaults. Any other format value leaves the
            // configuration holding exactly the caller's entries.
            if (formatVersion == XctestConfigurationFormat.Version1)
            {
                if (!this.ContainsKey("pathToXcodeReportingSocket"))
                {
                    this.PathToXcodeReportingSocket = null;
                }

                if (!this.ContainsKey("targetApplicationPath"))
                {
                    this.TargetApplicationPath = null;
                }

                if (!this.ContainsKey("sessionIdentifier"))
                {
                    this.SessionIdentifier = Guid.Empty;
                }

                if (!this.ContainsKey("reportResultsToIDE"))
                {
                    this.ReportResultsToIDE = false;
                }

                if (!this.ContainsKey("disablePerformanceMetrics"))
                {
                    this.DisablePerformanceMetrics = false;
                }

                if (!this.ContainsKey("testsToSkip"))
                {
                    this.TestsToSkip = null;
                }

                if (!this.ContainsKey("testBundleURL"))
                {
                    this.TestBundleURL = null;
                }

                if (!this.ContainsKey("treatMissingBaselinesAsFailures"))
                {
                    this.TreatMissingBaselinesAsFailures = false;
                }

                if (!this.ContainsKey("testBundleRelativePath"))
                {
                    this.TestBundleRelativePath = null;
                }

                if (!this.ContainsKey("baselineFileURL"))
                {
                    this.BaselineFileURL = null;
                }

                if (!this.ContainsKey("targetApplicationBundleID"))
                {
                    this.TargetApplicationBundleID = null;
                }

                if (!this.ContainsKey("productModuleName"))
                {
                    this.ProductModuleName = null;
                }

                if (!this.ContainsKey("reportActivities"))
                {
                    this.ReportActivities = false;
                }

                if (!this.ContainsKey("initializeForUITesting"))
                {
                    this.InitializeForUITesting = false;
                }

                if (!this.ContainsKey("aggregateStatisticsBeforeCrash"))
                {
                    // The crash statistics default is not null but a dictionary holding one empty
                    // mutable "XCSuiteRecordsKey" entry, so this key always carries a nested
                    // structure when it is archived.
                    this.AggregateStatisticsBeforeCrash = new InstrumentsDictionary();
                    this.AggregateStatisticsBeforeCrash.Add("XCSuiteRecordsKey", new InstrumentsMutableDictionary());
                }

                if (!this.ContainsKey("$class"))
                {
                    // "$class" is added with a null value so the key exists. The ContainsKey guard
                    // matters because Add throws on a key that is already present.
                    this.Add("$class", null);
                }

                if (!this.ContainsKey("testsToRun"))
                {
                    this.TestsToRun = null;
                }

                if (!this.ContainsKey("baselineFileRelativePath"))
                {
                    this.BaselineFileRelativePath = null;
                }

                if (!this.ContainsKey("testsMustRunOnMainThread"))
                {
                    this.TestsMustRunOnMainThread = false;
                }
            }
            else if (formatVersion == XctestConfigurationFormat.Version2)
            {
                if (!this.ContainsKey("targetApplicationBundleID"))
                {
                    this.TargetApplicationBundleID = null;
                }

                if (!this.ContainsKey("targetApplicationArguments"))
                {
                    this.TargetApplicationArguments = new Collection<string>();
                }

                if (!this.ContainsKey("testsToRun"))
                {
                    this.TestsToRun = null;
                }

                if (!this.ContainsKey("gatherLocalizableStringsData"))
                {
                    this.GatherLocalizableStringsData = false;
                }

                if (!this.ContainsKey("randomExecutionOrderingSeed"))
                {
                    this.RandomExecutionOrderingSeed = null;
                }

                if (!this.ContainsKey("formatVersion"))
                {
                    // The version key is written only in the Version2 branch. A Version1
                    // configuration built here has no "formatVersion" entry, and the preserialize
                    // list below relies on that absence to pick the Version1 subset.
                    this.FormatVersion = formatVersion;
                }

                if (!this.ContainsKey("testsMustRunOnMainThread"))
                {
                    this.TestsMustRunOnMainThread = false;
                }

                if (!this.ContainsKey("disablePerformanceMetrics"))
                {
                    this.DisablePerformanceMetrics = false;
                }

                if (!this.ContainsKey("$class"))
                {
                    this.Add("$class", null);
                }

                if (!this.ContainsKey("testsToSkip"))
                {
                    this.TestsToSkip = null;
                }

                if (!this.ContainsKey("testApplicationDependencies"))
                {
                    this.TestApplicationDependencies = null;
                }

                if (!this.ContainsKey("initializeForUITesting"))
                {
                    this.InitializeForUITesting = false;
                }

                if (!this.ContainsKey("bridgedProcessAutomationFrameworkPath"))
                {
                    this.BridgedProcessAutomationFrameworkPath = null;
                }

                if (!this.ContainsKey("systemAttachmentLifetime"))
                {
                    // Both attachment lifetimes default to KeepAlways and are stored through
                    // SetInt32, so they end up as wrapped numbers rather than raw ints.
                    this.SystemAttachmentLifetime = XCTAttachmentLifetime.KeepAlways;
                }

                if (!this.ContainsKey("reportActivities"))
                {
                    this.ReportActivities = false;
                }

                if (!this.ContainsKey("treatMissingBaselinesAsFailures"))
                {
                    this.TreatMissingBaselinesAsFailures = false;
                }

                if (!this.ContainsKey("targetApplicationPath"))
                {
                    this.TargetApplicationPath = null;
                }

                if (!this.ContainsKey("baselineFileURL"))
                {
                    this.BaselineFileURL = null;
                }

                if (!this.ContainsKey("testBundleURL"))
                {
                    this.TestBundleURL = null;
                }

                if (!this.ContainsKey("aggregateStatisticsBeforeCrash"))
                {
                    this.AggregateStatisticsBeforeCrash = new InstrumentsDictionary();
                    this.AggregateStatisticsBeforeCrash.Add("XCSuiteRecordsKey", new InstrumentsMutableDictionary());
                }

                if (!this.ContainsKey("emitOSLogs"))
                {
                    this.EmitOSLogs = false;
                }

                if (!this.ContainsKey("testBundleRelativePath"))
                {
                    this.TestBundleRelativePath = null;
                }

                if (!this.ContainsKey("sessionIdentifier"))
                {
                    this.SessionIdentifier = Guid.Empty;
                }

                if (!this.ContainsKey("testsDrivenByIDE"))
                {
                    this.TestsDrivenByIDE = false;
                }

                if (!this.ContainsKey("testsDrivenByIDE"))
                {
                    this.TestsDrivenByIDE = false;
                }

                if (!this.ContainsKey("targetApplicationEnvironment"))
                {
                    this.TargetApplicationEnvironment = null;
                }

                if (!this.ContainsKey("automationFrameworkPath"))
                {
                    this.AutomationFrameworkPath = null;
                }

                if (!this.ContainsKey("testExecutionOrdering"))
                {
                    // Zero is the ordering default. It is stored as a wrapped number, the same as
                    // the attachment lifetimes.
                    this.TestExecutionOrdering = 0;
                }

                if (!this.ContainsKey("productModuleName"))
                {
                    this.ProductModuleName = null;
                }

                if (!this.ContainsKey("testApplicationUserOverrides"))
                {
                    this.TestApplicationUserOverrides = null;
                }

                if (!this.ContainsKey("userAttachmentLifetime"))
                {
                    this.UserAttachmentLifetime = XCTAttachmentLifetime.KeepAlways;
                }

                if (!this.ContainsKey("reportResultsToIDE"))
                {
                    this.ReportResultsToIDE = false;
                }

                if (!this.ContainsKey("$class"))
                {
                    this.Add("$class", null);
                }

                if (!this.ContainsKey("baselineFileRelativePath"))
                {
                    this.BaselineFileRelativePath = null;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XctestConfiguration"/>.
        /// </summary>
        public XctestConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XctestConfiguration"/>.
        /// </summary>
        /// <param name="formatVersion">
        /// The format version of the .xctestconfiguration file.
        /// </param>
        public XctestConfiguration(XctestConfigurationFormat formatVersion)
            : this(new Dictionary<string, object>(), formatVersion)
        {
        }

        // $class
        /// <summary>
        /// Gets or sets the class of the object.
        /// </summary>
        public string Class
        {
            // After the constructor fills defaults this returns null, because "$class" is seeded
            // with a null value. A non-string value here makes the cast in GetString throw.
            get { return GetString("$class"); }
            set { SetString("$class", value); }
        }

        // testTimeoutsEnabled
        /// <summary>
        /// Gets or sets a value indicating whether tests should time out if their default test execution time allowance (see defaultTestExecutionTimeAllowance) is exceeded.
        /// </summary>
        public bool TestTimeoutsEnabled
        {
            get { return GetBool("testTimeoutsEnabled"); }
            set { SetBool("testTimeoutsEnabled", value); }
        }

        // IDECapabilities
        /// <summary>
        /// Gets or sets the capabilities of the IDE that is running the tests.
        /// </summary>
        public XCTCapabilities IDECapabilities
        {
            get
            {
                // The getter builds a new XCTCapabilities around the stored dictionary on every
                // call, and returns null when the key is absent.
                if (this.ContainsKey("IDECapabilities")) return new XCTCapabilities(GetDictionary("IDECapabilities"));
                else return null;
            }
            set
            {
                // XCTCapabilities is one of the types SetDictionary stores as given, so the
                // instance passed in is kept rather than wrapped again.
                SetDictionary("IDECapabilities", value);
            }
        }

        // defaultTestExecutionTimeAllowance
        /// <summary>
        /// Gets or sets the default amount of time (in seconds) that tests have to finish when TestTimeoutsEnabled is set to YES.
        /// </summary>
        public long DefaultTestExecutionTimeAllowance
        {
            // The stored value must be a boxed long. GetInt64 unboxes it directly, so a boxed int
            // or a wrapped number under this key makes the getter throw.
            get { return GetInt64("defaultTestExecutionTimeAllowance"); }
            set { SetInt64("defaultTestExecutionTimeAllowance", value); }
        }

        // maximumTestExecutionTimeAllowance
        /// <summary>
        /// Gets or sets the maximum amount of time (in seconds) the test run is allowed to take.
        /// If set to nil, the test run is allowed to take an infinite amount of time.
        /// </summary>
        public string MaximumTestExecutionTimeAllowance
        {
            get { return GetString("maximumTestExecutionTimeAllowance"); }
            set { SetString("maximumTestExecutionTimeAllowance", value); }
        }

        // performanceTestConfiguration
        /// <summary>
        /// Gets or sets the performance test configuration.
        /// </summary>
        public string PerformanceTestConfiguration
        {
            get { return GetString("performanceTestConfiguration"); }
            set { SetString("performanceTestConfiguration", value); }
        }

        // traceCollectionEnabled_v2
        /// <summary>
        /// Gets or sets a value indicating whether instruments traces should be collected.
        /// </summary>
        public string TraceCollectionEnabled2
        {
            get { return GetString("traceCollectionEnabled_v2"); }
            set { SetString("traceCollectionEnabled_v2", value); }
        }

        // formatVersion 1 properties

        // pathToXcodeReportingSocket
        /// <summary>
        /// Gets or sets the path to the Xcode reporting socket.
        /// </summary>
        public string PathToXcodeReportingSocket
        {
            get { return GetString("pathToXcodeReportingSocket"); }
            set { SetString("pathToXcodeReportingSocket", value); }
        }

        // targetApplicationPath
        /// <summary>
        /// Gets or sets the path to the target application.
        /// </summary>
        public string TargetApplicationPath
        {
            get { return GetString("targetApplicationPath"); }
            set { SetString("targetApplicationPath", value); }
        }

        // sessionIdentifier
        /// <summary>
        /// Gets or sets a unique identifier representing the current test session. If nil, no session identifier will be made available to the app being tested.
        /// </summary>
        public Guid SessionIdentifier
        {
            get { return GetGuid("sessionIdentifier"); }
            // The unset default is Guid.Empty, stored through SetGuid as an NSUuid.
            set { SetGuid("sessionIdentifier", value); }
        }

        // reportResultsToIDE
        /// <summary>
        /// Gets or sets a value indicating whether the results should be reported to the IDE (see the XCTestObservation protocol and the XCTestObservationCenter class.
        /// </summary>
        public bool ReportResultsToIDE
        {
            get { return GetBool("reportResultsToIDE"); }
            set { SetBool("reportResultsToIDE", value); }
        }

        // disablePerformanceMetrics
        /// <summary>
        /// Gets or sets a value indicating whether performance metrics reporting should be disabled for the test session.
        /// </summary>
        public bool DisablePerformanceMetrics
        {
            get { return GetBool("disablePerformanceMetrics"); }
            set { SetBool("disablePerformanceMetrics", value); }
        }

        // testsToSkip
        /// <summary>
        /// Gets or sets the names of the tests to skip.
        /// </summary>
        public Collection<string> TestsToSkip
        {
            get { return GetStringCollection("testsToSkip"); }
            set { SetStringCollection("testsToSkip", value); }
        }

        // testBundleURL
        /// <summary>
        /// Gets or sets the URL of the test target’s bundle.
        /// </summary>
        public Uri TestBundleURL
        {
            get { return GetUri("testBundleURL"); }
            set { SetUri("testBundleURL", value); }
        }

        // treatMissingBaselinesAsFailures
        /// <summary>
        /// Gets or sets a value indicating whether missing performance metrics baselines should be treated as failures.
        /// </summary>
        public bool TreatMissingBaselinesAsFailures
        {
            get { return GetBool("treatMissingBaselinesAsFailures"); }
            set { SetBool("treatMissingBaselinesAsFailures", value); }
        }

        // testBundleRelativePath
        /// <summary>
        /// Gets or sets the path of the test target’s bundle relative to the IDE’s bundle.
        /// </summary>
        public string TestBundleRelativePath
        {
            get { return GetString("testBundleRelativePath"); }
            set { SetString("testBundleRelativePath", value); }
        }

        // baselineFileURL
        /// <summary>
        /// Gets or sets the URL of the performance Metrics baseline file .json.
        /// </summary>
        public Uri BaselineFileURL
        {
            get { return GetUri("baselineFileURL"); }
            set { SetUri("baselineFileURL", value); }
        }

        // targetApplicationBundleID
        /// <summary>
        /// Gets or sets the bundle ID of the target application being tested.
        /// </summary>
        public string TargetApplicationBundleID
        {
            get { return GetString("targetApplicationBundleID"); }
            set { SetString("targetApplicationBundleID", value); }
        }

        // productModuleName
        /// <summary>
        /// Gets or sets the Swift module name of the Xcode test target.
        /// </summary>
        public string ProductModuleName
        {
            get { return GetString("productModuleName"); }
            set { SetString("productModuleName", value); }
        }

        // reportActivities
        /// <summary>
        /// Gets or sets a value indicating whether activities should be reported to the IDE.
        /// </summary>
        public bool ReportActivities
        {
            get { return GetBool("reportActivities"); }
            set { SetBool("reportActivities", value); }
        }

        // initializeForUITesting
        /// <summary>
        /// Gets or sets a value indicating whether the Xcode test target should be initialized for UI testing.
        /// </summary>
        public bool InitializeForUITesting
        {
            get { return GetBool("initializeForUITesting"); }
            set { SetBool("initializeForUITesting", value); }
        }

        // aggregateStatisticsBeforeCrash
        /// <summary>
        /// Gets or sets the aggregate statistics collected before a crash.
        /// </summary>
        public Dictionary<string, object> AggregateStatisticsBeforeCrash
        {
            get { return GetDictionary("aggregateStatisticsBeforeCrash"); }
            set { SetDictionary("aggregateStatisticsBeforeCrash", value); }
        }

        // testsToRun
        /// <summary>
        /// Gets or sets the names of the tests to run.
        /// </summary>
        public Collection<string> TestsToRun
        {
            get { return GetStringCollection("testsToRun"); }
            set { SetStringCollection("testsToRun", value); }
        }

        // baselineFileRelativePath
        /// <summary>
        /// Gets or sets performance baseline file relative path.
        /// </summary>
        public string BaselineFileRelativePath
        {
            get { return GetString("baselineFileRelativePath"); }
            set { SetString("baselineFileRelativePath", value); }
        }

        // testsMustRunOnMainThread
        /// <summary>
        /// Gets or sets a value indicating whether tests should be required to start on the process's main thread.
        /// </summary>
        public bool TestsMustRunOnMainThread
        {
            get { return GetBool("testsMustRunOnMainThread"); }
            set { SetBool("testsMustRunOnMainThread", value); }
        }

        // formatVersion 2 properties

        // targetApplicationArguments
        /// <summary>
        /// Gets or sets additional command-line arguments for the target application.
        /// </summary>
        public Collection<string> TargetApplicationArguments
        {
            get { return GetStringCollection("targetApplicationArguments"); }
            set { SetStringCollection("targetApplicationArguments", value); }
        }

        // gatherLocalizableStringsData
        /// <summary>
        /// Gets or sets a value indicating that the localized strings for the application's locale should be collected.
        /// </summary>
        public bool GatherLocalizableStringsData
        {
            get { return GetBool("gatherLocalizableStringsData"); }
            set { SetBool("gatherLocalizableStringsData", value); }
        }

        // randomExecutionOrderingSeed
        /// <summary>
        /// Gets or sets the seed used to randomize the test case execution order.
        /// </summary>
        public string RandomExecutionOrderingSeed
        {
            get { return GetString("randomExecutionOrderingSeed"); }
            set { SetString("randomExecutionOrderingSeed", value); }
        }

        // formatVersion
        /// <summary>
        /// Gets or sets the format version of the .xctestconfiguration file.
        /// </summary>
        public XctestConfigurationFormat FormatVersion
        {
            get { return (XctestConfigurationFormat)GetInt32("formatVersion"); }
            // The format version is deliberately stored as a plain boxed int (asNsNumber false).
            // The first constructor unboxes "formatVersion" straight into the enum, and that unbox
            // only succeeds for a boxed int or enum.
            set { SetInt32("formatVersion", (int)value, asNsNumber: false); }
        }

        // testApplicationDependencies
        /// <summary>
        /// Gets or sets the bundle IDs that the test target should treat as applications it will use.
        /// </summary>
        public Dictionary<string, object> TestApplicationDependencies
        {
            get { return GetDictionary("testApplicationDependencies"); }
            set { SetDictionary("testApplicationDependencies", value); }
        }

        // bridgedProcessAutomationFrameworkPath
        /// <summary>
        /// Gets or sets the path to the host macOS XCTest automation framework.
        /// </summary>
        public string BridgedProcessAutomationFrameworkPath
        {
            get { return GetString("bridgedProcessAutomationFrameworkPath"); }
            set { SetString("bridgedProcessAutomationFrameworkPath", value); }
        }

        // systemAttachmentLifetime
        /// <summary>
        /// Gets or sets the XCTAttachmentLifetime to use for system attachments.
        /// </summary>
        public XCTAttachmentLifetime SystemAttachmentLifetime
        {
            get { return (XCTAttachmentLifetime)GetInt32("systemAttachmentLifetime"); }
            // Unlike FormatVersion, this value is wrapped as a plist number. The getter accepts
            // either form, because GetInt32 checks for NSNumber first.
            set { SetInt32("systemAttachmentLifetime", (int)value, true); }
        }

        // emitOSLogs
        /// <summary>
        /// Gets or sets a value indicating whether the test target should generate OS Signpost logs.
        /// </summary>
        public bool EmitOSLogs
        {
            get { return GetBool("emitOSLogs"); }
            set { SetBool("emitOSLogs", value); }
        }

        // testsDrivenByIDE
        /// <summary>
        /// Gets or sets a value indicating whether tests are being driven by the IDE and whether the support processes should expect initial handshakes before proceeding.
        /// </summary>
        public bool TestsDrivenByIDE
        {
            get { return GetBool("testsDrivenByIDE"); }
            set { SetBool("testsDrivenByIDE", value); }
        }

        // targetApplicationEnvironment
        /// <summary>
        /// Gets or sets an environment dictionary to launch the target application with.
        /// </summary>
        public Dictionary<string, object> TargetApplicationEnvironment
        {
            get { return GetDictionary("targetApplicationEnvironment"); }
            set { SetDictionary("targetApplicationEnvironment", value); }
        }

        // automationFrameworkPath
        /// <summary>
        /// Gets or sets the path to the iOS XCTest automation framework.
        /// </summary>
        public string AutomationFrameworkPath
        {
            get { return GetString("automationFrameworkPath"); }
            set { SetString("automationFrameworkPath", value); }
        }

        // testExecutionOrdering
        /// <summary>
        /// Gets or sets a value that determines whether test methods are executed in a deterministic order.
        /// </summary>
        public int TestExecutionOrdering
        {
            get { return GetInt32("testExecutionOrdering"); }
            set { SetInt32("testExecutionOrdering", value, true); }
        }

        // testApplicationUserOverrides
        /// <summary>
        /// Gets or sets the user overrides for the test application.
        /// </summary>
        public string TestApplicationUserOverrides
        {
            get { return GetString("testApplicationUserOverrides"); }
            set { SetString("testApplicationUserOverrides", value); }
        }

        // userAttachmentLifetime
        /// <summary>
        /// Gets or sets user attachment lifetimes override.
        /// </summary>
        public XCTAttachmentLifetime UserAttachmentLifetime
        {
            get { return (XCTAttachmentLifetime)GetInt32("userAttachmentLifetime"); }
            set { SetInt32("userAttachmentLifetime", (int)value, true); }
        }

        /// <inheritdoc />
        public IEnumerable<string> ClassNames => new string[] { "XCTestConfiguration", "NSObject" };

        /// <inheritdoc />
        IEnumerable<string> IPreserializeValues.Values
        {
            get
            {
                // Find a minimal subset of properties that are needed by XCTest.
                if (!this.ContainsKey("formatVersion") || this.FormatVersion == XctestConfigurationFormat.Version1)
                {
                    // A new array is returned on each access, so a caller cannot change the list
                    // another caller sees.
                    return new string[]
                    {
                        "testBundleURL",
                        "sessionIdentifier",
                        "productModuleName",
                        "aggregateStatisticsBeforeCrash"
                    };
                }
                else
                {
                    return new string[] {
                        "formatVersion",
                        "testBundleURL",
                        "targetApplicationArguments",
                        "targetApplicationEnvironment",
                        "sessionIdentifier",
                        "testApplicationDependencies",
                        "productModuleName",
                        "aggregateStatisticsBeforeCrash",
                        "automationFrameworkPath",
                        "defaultTestExecutionTimeAllowance",
                        "IDECapabilities",
                    };
                }
            }
        }

        /// <summary>
        /// Opens an .xctestconfiguration file.
        /// </summary>
        /// <param name="fileName"> The file name to open.</param>
        /// <returns>An instance of the <see cref="XctestConfiguration"/> class.</returns>
        public static XctestConfiguration Open(string fileName)
        {
            // The file stream is disposed as soon as parsing finishes. The returned configuration
            // holds no reference to it.
            using (Stream stream = File.OpenRead(fileName))
            {
                return Open(stream);
            }
        }

        /// <summary>
        /// Opens an .xctestconfiguration file.
        /// </summary>
        /// <param name="stream">The stream for the .xctestconfiguration file.</param>
        /// <returns>An instance of the <see cref="XctestConfiguration"/> class.</returns>
        public static XctestConfiguration Open(Stream stream)
        {
            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The parser used here is the binary property list parser, so the input is read as a
            // binary plist, the same form Save writes.
            Claunia.PropertyList.NSObject plist = Claunia.PropertyList.BinaryPropertyListParser.Parse(stream);

            // The unarchived root must be a string-keyed dictionary, or this cast throws. Going
            // through the one-argument constructor means the file's own "formatVersion" decides
            // which defaults are filled in.
            return new XctestConfiguration((Dictionary<string, object>)NSKeyedUnarchiver.Unarchive(plist));
        }

        /// <summary>
        /// Saves the <see cref="XctestConfiguration"/> object to a stream.
        /// </summary>
        /// <param name="stream">The stream to write the object to.</param>
        /// <param name="order">The order in which the properties are sorted.</param>
        public void Save(Stream stream, NSKeyedArchiveOrder order = NSKeyedArchiveOrder.Default)
        {
            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The archive is built from this instance and the chosen order. This class also
            // supplies its own class names and preserialize key list to that process through the
            // interfaces it implements.
            Claunia.PropertyList.NSDictionary dict = NSKeyedArchiver.FromObject(this, null, order);
            // ReuseObjectIds is turned off, so the writer does not merge equal values into one
            // shared object reference. The custom comparers control how objects are matched while
            // being added and looked up.
            Claunia.PropertyList.BinaryPropertyListWriter writer = new Claunia.PropertyList.BinaryPropertyListWriter(stream, Claunia.PropertyList.BinaryPropertyListWriter.VERSION_00, new AddObjectEqualityComparer(false), new GetObjectEqualityComparer())
            {
                ReuseObjectIds = false,
            };
            writer.Write(dict);
        }

        private void SetString(string key, string value)
        {
            this[key] = value;
        }

        private string GetString(string key)
        {
            if (this.ContainsKey(key))
            {
                // This is a direct cast, so a stored value of any other type (for example a
                // wrapped plist string) throws InvalidCastException.
                return (string)this[key];
            }
            else
            {
                return null;
            }
        }

        private void SetGuid(string key, Guid value)
        {
            // The Guid is stored wrapped in an NSUuid so that it is archived in the keyed-archive
            // UUID form.
            NSUuid uuid = new NSUuid(value);
            this[key] = uuid;
        }

        private Guid GetGuid(string key)
        {
            // The value may still be stored as a dictionary (for example, an NSUUID
            // with $class and NS.uuidbytes entries); convert it to a Guid first.
            if (this[key] is Dictionary<string, object> dict)
            {
                NSUuid uuid = new NSUuid(dict);
                // The decoded Guid replaces the stored dictionary, so reading this property
                // changes the contents of the configuration.
                this[key] = uuid.Value;
            }

            return (Guid)this[key];
        }

        private void SetBool(string key, bool value)
        {
            this[key] = value;
        }

        private bool GetBool(string key)
        {
            // A missing key and a null value both read as false, so a default of false cannot be
            // told apart from an unset key through this getter.
            if (!this.ContainsKey(key) || this[key] is null)
            {
                return false;
            }

            // The value must be a boxed bool. A wrapped plist boolean under this key makes the
            // cast throw.
            return (bool)this[key];
        }

        private void SetInt32(string key, int value, bool asNsNumber = true)
        {
            if (asNsNumber)
            {
                // The int is widened to long before wrapping, so the plist number is created from
                // a 64-bit value. For example, 2 is stored as a number object holding 2L.
                this[key] = Claunia.PropertyList.NSObject.Wrap((long)value);
            }
            else
            {
                // Stored unwrapped, this remains a boxed int. The cast on the last line of
                // GetInt32 relies on that.
                this[key] = value;
            }
        }

        private int GetInt32(string key)
        {
            if (!this.ContainsKey(key) || this[key] is null)
            {
                // A missing key or a null value reads as 0. For the attachment-lifetime
                // properties, that 0 is then cast to the enum.
                return 0;
            }

            if (this[key] is Claunia.PropertyList.NSNumber number)
            {
                // This handles values written with asNsNumber true, and values that arrive as
                // plist numbers after unarchiving.
                return number.ToInt();
            }

            return (int)this[key];
        }

        private void SetInt64(string key, long value)
        {
            this[key] = value;
        }

        private long GetInt64(string key)
        {
            if (!this.ContainsKey(key) || this[key] is null)
            {
                return 0;
            }

            // Only a boxed long unboxes here. A boxed int, or a wrapped number, under this key
            // throws InvalidCastException.
            return (long)this[key];
        }

        private void SetStringCollection(string key, Collection<string> value)
        {
            if (value == null)
            {
                // Null is stored as an explicit null entry rather than removing the key, so
                // ContainsKey stays true and the key is still present when archived.
                this[key] = value;
                return;
            }

            // The strings are copied into a Collection<object> because that is the only collection
            // type GetStringCollection recognises. Storing the Collection<string> itself would
            // make the getter throw NotSupportedException.
            Collection<object> valueList = new Collection<object>();

            foreach (string item in value)
            {
                valueList.Add(item);
            }

            this[key] = valueList;
        }

        private Collection<string> GetStringCollection(string key)
        {
            // A missing key and an explicit null both read as null, never as an empty collection.
            if (!this.ContainsKey(key) || this[key] is null)
            {
                return null;
            }

            if (this[key] is Collection<object> collection)
            {
                // Each get returns a new copy, so adding to the returned collection does not
                // change the stored value; assign it back through the setter instead.
                Collection<string> value = new Collection<string>();
                foreach (object item in collection)
                {
                    // Every element must be a string, or this cast throws partway through the
                    // copy.
                    value.Add((string)item);
                }

                return value;
            }

            // Any stored value other than null or a Collection<object> is rejected, including a
            // typed Collection<string>.
            throw new NotSupportedException();
        }

        private void SetUri(string key, Uri value)
        {
            if (value != null)
            {
                // The Uri is stored wrapped in an NSUrl so that it is archived in the
                // keyed-archive URL form.
                this[key] = new NSUrl(value);
            }
            else
            {
                // As with strings, a null Uri leaves the key present with a null value.
                this[key] = null;
            }
        }

        private Uri GetUri(string key)
        {
            if (!this.ContainsKey(key) || this[key] is null)
            {
                return null;
            }

            // An unarchived URL arrives as a dictionary. It is decoded once and the stored entry
            // replaced, so later reads take the cast path directly.
            if (this[key] is Dictionary<string, object> dict)
            {
                this[key] = new NSUrl(dict).Value;
            }

            // The stored value must be a Uri by this point. An NSUrl written by SetUri is not a
            // Uri, so reading the property back right after setting a non-null value depends on
            // that cast succeeding.
            return (Uri)this[key];
        }

        private Dictionary<string, object> GetDictionary(string key)
        {
            if (!this.ContainsKey(key) || this[key] is null)
            {
                return null;
            }

            // InstrumentsDictionary and the other wrapper types used here are themselves
            // string-keyed dictionaries, so they are excluded here and kept as stored.
            if (this[key] is Dictionary<string, object> dict && !(dict is InstrumentsDictionary || dict is InstrumentsMutableDictionary || dict is XCTCapabilities))
            {
                // The stored entry is replaced with the wrapper before it is returned, so the
                // caller gets the instance that is now held under the key.
                this[key] = new InstrumentsDictionary(dict);
            }

            return (Dictionary<string, object>)this[key];
        }

        private void SetDictionary(string key, Dictionary<string, object> value)
        {
            // Values that are already one of the archive-aware dictionary types, or null, are
            // stored by reference. Changes made later through the caller's reference are therefore
            // seen when saving.
            if (value == null || value is InstrumentsDictionary || value is InstrumentsMutableDictionary || value is XCTCapabilities)
            {
                this[key] = value;
            }
            else
            {
                // Plain dictionaries are wrapped in an InstrumentsDictionary so that every
                // non-null dictionary value under these keys is an archive-aware type.
                this[key] = new InstrumentsDictionary(value);
            }
        }
    }

    /// <summary>
    /// Extension methods for <see cref="Guid"/>.
    /// </summary>
    public static class GuidExtensions
    {
        /// <summary>
        /// Reverses the endianness of a <see cref="Guid"/>.
        /// </summary>
        /// <param name="value">The value of which to reverse the endianness.</param>
        /// <returns>A new <see cref="Guid"/> with the specified endianness.</returns>
        public static Guid ReverseEndianness(this Guid value)
        {
            // ToByteArray lays out the first three fields (4, 2 and 2 bytes) little-endian.
            // Reading them back big-endian swaps their byte order, while the last 8 bytes pass
            // through unchanged. For example, 00112233-4455-6677-8899-aabbccddeeff becomes
            // 33221100-5544-7766-8899-aabbccddeeff, and applying the method twice restores the
            // original value.
            byte[] bytes = value.ToByteArray();
            return new Guid(
                BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(0, 4)),
                BinaryPrimitives.ReadInt16BigEndian(bytes.AsSpan(4, 2)),
                BinaryPrimitives.ReadInt16BigEndian(bytes.AsSpan(6, 2)),
                bytes[8],
                bytes[9],
                bytes[10],
                bytes[11],
                bytes[12],
                bytes[13],
                bytes[14],
                bytes[15]);
        }
    }
}
