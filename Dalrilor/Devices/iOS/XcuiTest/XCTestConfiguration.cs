/*
 * Holds an XCTest configuration as a string-keyed dictionary that can be read from and written to
 * a binary property list keyed archive, with typed properties layered over the raw entries. Open
 * parses the stream, unarchives it into a plain dictionary and passes that to the constructor,
 * which copies every entry and then fills in defaults for the keys its format version expects.
 * Each property goes through a private Get/Set pair that converts between the stored archive form
 * (NSUuid, NSUrl, NSNumber, Collection<object>, wrapper dictionaries) and a .NET type, and the
 * Guid, Uri and dictionary getters write their converted value back into the entry. Save hands the
 * whole instance to NSKeyedArchiver and writes the result with BinaryPropertyListWriter.
 */
namespace Dalrilor.Devices.iOS.XcuiTest
{
    using Dalrilor.Devices.iOS.Instruments;
    using Claunia.PropertyList;
    using Dalrilor.iOS.Apps;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;

    /// <summary>
    /// Represents an XCTest configuration.
    /// </summary>
    internal class XctestConfiguration : Dictionary<string, object>, ISecureCoding, ICustomSorting, IClassInformation, IPreserializeValues
    {
        /// <summary>
        /// Takes the format from the dictionary's own "formatVersion" entry and falls back to
        /// Version1 when it is absent. The unboxing cast succeeds only for a boxed int or enum
        /// value; an entry holding an NSNumber raises InvalidCastException.
        /// </summary>
        public XctestConfiguration(Dictionary<string, object> dictionary)
            : this(dictionary, dictionary.ContainsKey("formatVersion") ? (XctestConfigurationFormat)dictionary["formatVersion"] : XctestConfigurationFormat.Version1)
        {
        }

        /// <summary>
        /// Entries are copied one by one, so the new instance owns its top-level map while nested
        /// values such as collections and dictionaries are shared by reference with the source.
        /// Defaults are then added only for missing keys, so every value read from a file wins over
        /// its default. A format other than Version1 or Version2 gets no defaults at all.
        /// </summary>
        public XctestConfiguration(Dictionary<string, object> dictionary, XctestConfigurationFormat formatVersion)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            foreach (var item in dictionary)
            {
                this.Add(item.Key, item.Value);
            }

            // This branch never writes a "formatVersion" entry, and IPreserializeValues.Values
            // treats an instance without that entry as Version1.
            if (formatVersion == XctestConfigurationFormat.Version1)
            {
                // Each default goes through its property setter so it is stored in the form the
                // matching getter expects: a null string, false as a boxed bool, a Guid wrapped in
                // NSUuid, and so on.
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
                    // Stored through SetGuid, so the entry holds an NSUuid rather than a Guid
                    // until GetGuid converts it.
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
                    // The setter keeps an InstrumentsDictionary as it is and the getter returns
                    // that same stored instance, so the Add on the next line lands in the
                    // configuration itself. The resulting entry has one key, "XCSuiteRecordsKey",
                    // mapped to an empty InstrumentsMutableDictionary.
                    this.AggregateStatisticsBeforeCrash = new InstrumentsDictionary();
                    this.AggregateStatisticsBeforeCrash.Add("XCSuiteRecordsKey", new InstrumentsMutableDictionary());
                }

                if (!this.ContainsKey("$class"))
                {
                    // Added directly with a null value; the Class setter would store the same
                    // null.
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
                // Version2 fills a wider set of keys than Version1, including target arguments and
                // environment, attachment lifetimes and execution ordering, and only this branch
                // writes "formatVersion".
                if (!this.ContainsKey("targetApplicationBundleID"))
                {
                    this.TargetApplicationBundleID = null;
                }

                if (!this.ContainsKey("targetApplicationArguments"))
                {
                    // Unlike TestsToRun and TestsToSkip, which default to null, the arguments
                    // default to an empty collection, stored by SetStringCollection as an empty
                    // Collection<object>.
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
                    // FormatVersion stores a raw int rather than an NSNumber, so the entry stays
                    // castable by the one-argument constructor if this dictionary is passed to it
                    // again.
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
                    // Stored as an NSNumber through SetInt32, as is UserAttachmentLifetime further
                    // down.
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
                    // Zero is stored as an NSNumber, so TestExecutionOrdering reads it back as 0
                    // through NSNumber.ToInt.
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

                if (!this.ContainsKey("baselineFileRelativePath"))
                {
                    this.BaselineFileRelativePath = null;
                }
            }
        }

        /// <summary>
        /// Leaves the dictionary empty with no defaults, so getters that index the dictionary
        /// directly, such as GetBool, GetString and GetGuid, throw KeyNotFoundException until their
        /// keys are set.
        /// </summary>
        public XctestConfiguration()
        {
        }

        /// <summary>
        /// Builds a configuration that holds only the defaults of the given format.
        /// </summary>
        public XctestConfiguration(XctestConfigurationFormat formatVersion)
            : this(new Dictionary<string, object>(), formatVersion)
        {
        }

        /// <summary>
        /// Gets or sets the class which represents the serialized instance data.
        /// </summary>
        public string Class
        {
            get
            {
                // After either defaulting branch "$class" holds null unless the source dictionary
                // supplied a value, and the cast then returns null.
                return this.GetString("$class");
            }

            set
            {
                this.SetString("$class", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether tests are timed-out.
        /// </summary>
        public bool TestTimeoutsEnabled
        {
            get
            {
                // Neither format adds this key by default, so reading it on a configuration that
                // lacks it throws KeyNotFoundException.
                return this.GetBool("testTimeoutsEnabled");
            }

            set
            {
                this.SetBool("testTimeoutsEnabled", value);
            }
        }

        public XCTCapabilities IDECapabilities
        {
            get
            {
                // The result is built through Dictionary's copy constructor, so it is a separate
                // copy even when the stored entry is already an XCTCapabilities: changes to it are
                // kept only if the object is assigned back through the setter. The key must be
                // present and non-null, because GetDictionary otherwise returns null and the copy
                // constructor rejects a null source.
                return new XCTCapabilities(this.GetDictionary("IDECapabilities"));
            }

            set
            {
                // SetDictionary keeps an XCTCapabilities as it is, so the stored entry is the very
                // object passed in.
                this.SetDictionary("IDECapabilities", value);
            }
        }

        public long DefaultTestExecutionTimeAllowance
        {
            get
            {
                // Unboxing requires exactly a boxed long; an entry holding an int or an NSNumber
                // raises InvalidCastException, and neither format defaults this key.
                return this.GetInt64("defaultTestExecutionTimeAllowance");
            }

            set
            {
                this.SetInt64("defaultTestExecutionTimeAllowance", value);
            }
        }

        /// <summary>
        /// Gets or sets a value representing the maximum number of seconds a test is allowed to execute before
        /// being determined to be failed by timing out.
        /// </summary>
        public string MaximumTestExecutionTimeAllowance
        {
            get
            {
                return this.GetString("maximumTestExecutionTimeAllowance");
            }

            set
            {
                this.SetString("maximumTestExecutionTimeAllowance", value);
            }
        }

        public string PerformanceTestConfiguration
        {
            get
            {
                return this.GetString("performanceTestConfiguration");
            }

            set
            {
                this.SetString("performanceTestConfiguration", value);
            }
        }

        public string TraceCollectionEnabled2
        {
            get
            {
                return this.GetString("traceCollectionEnabled_v2");
            }

            set
            {
                this.SetString("traceCollectionEnabled_v2", value);
            }
        }

        /// <summary>
        /// Gets or sets the path of Xcode reporting socket.
        /// </summary>
        public string PathToXcodeReportingSocket
        {
            get
            {
                return this.GetString("pathToXcodeReportingSocket");
            }

            set
            {
                this.SetString("pathToXcodeReportingSocket", value);
            }
        }

        public string TargetApplicationPath
        {
            get
            {
                return this.GetString("targetApplicationPath");
            }

            set
            {
                this.SetString("targetApplicationPath", value);
            }
        }

        public Guid SessionIdentifier
        {
            get
            {
                // After the first read of a dictionary-form value the entry holds a plain Guid,
                // see GetGuid.
                return this.GetGuid("sessionIdentifier");
            }

            set
            {
                this.SetGuid("sessionIdentifier", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the test results should be reported to the IDE.
        /// </summary>
        public bool ReportResultsToIDE
        {
            get
            {
                return this.GetBool("reportResultsToIDE");
            }

            set
            {
                this.SetBool("reportResultsToIDE", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether performance metrics collecting is disabled.
        /// </summary>
        public bool DisablePerformanceMetrics
        {
            get
            {
                return this.GetBool("disablePerformanceMetrics");
            }

            set
            {
                this.SetBool("disablePerformanceMetrics", value);
            }
        }

        public Collection<string> TestsToSkip
        {
            get
            {
                // Returns a fresh Collection<string> on every read, so adding to the result does
                // not change the configuration; assign the edited collection back.
                return this.GetStringCollection("testsToSkip");
            }

            set
            {
                this.SetStringCollection("testsToSkip", value);
            }
        }

        public Uri TestBundleURL
        {
            get
            {
                // On first read a dictionary-form value is replaced in the entry by the Uri it
                // describes, see GetUri.
                return this.GetUri("testBundleURL");
            }

            set
            {
                this.SetUri("testBundleURL", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether missing performance baselines should be treated as test failures.
        /// </summary>
        public bool TreatMissingBaselinesAsFailures
        {
            get
            {
                return this.GetBool("treatMissingBaselinesAsFailures");
            }

            set
            {
                this.SetBool("treatMissingBaselinesAsFailures", value);
            }
        }

        public string TestBundleRelativePath
        {
            get
            {
                return this.GetString("testBundleRelativePath");
            }

            set
            {
                this.SetString("testBundleRelativePath", value);
            }
        }

        /// <summary>
        /// Gets or sets the path on the local machine of the baseline file to be used for performance testing.
        /// </summary>
        public Uri BaselineFileURL
        {
            get
            {
                return this.GetUri("baselineFileURL");
            }

            set
            {
                this.SetUri("baselineFileURL", value);
            }
        }

        /// <summary>
        /// Gets or sets the application bundle ID to be tested against.
        /// </summary>
        public string TargetApplicationBundleID
        {
            get
            {
                return this.GetString("targetApplicationBundleID");
            }

            set
            {
                this.SetString("targetApplicationBundleID", value);
            }
        }

        public string ProductModuleName
        {
            get
            {
                return this.GetString("productModuleName");
            }

            set
            {
                this.SetString("productModuleName", value);
            }
        }

        public bool ReportActivities
        {
            get
            {
                return this.GetBool("reportActivities");
            }

            set
            {
                this.SetBool("reportActivities", value);
            }
        }

        public bool InitializeForUITesting
        {
            get
            {
                return this.GetBool("initializeForUITesting");
            }

            set
            {
                this.SetBool("initializeForUITesting", value);
            }
        }

        public Dictionary<string, object> AggregateStatisticsBeforeCrash
        {
            get
            {
                // A plain dictionary is swapped for an InstrumentsDictionary in place, so the
                // returned object is the stored one and edits made through it are kept.
                return this.GetDictionary("aggregateStatisticsBeforeCrash");
            }

            set
            {
                this.SetDictionary("aggregateStatisticsBeforeCrash", value);
            }
        }

        public Collection<string> TestsToRun
        {
            get
            {
                return this.GetStringCollection("testsToRun");
            }

            set
            {
                this.SetStringCollection("testsToRun", value);
            }
        }

        /// <summary>
        /// Gets or sets the relative path, inside the test bundle, of the baseline file to be used for performance testing.
        /// </summary>
        public string BaselineFileRelativePath
        {
            get
            {
                return this.GetString("baselineFileRelativePath");
            }

            set
            {
                this.SetString("baselineFileRelativePath", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating that test code should run in the application's main thread.
        /// </summary>
        public bool TestsMustRunOnMainThread
        {
            get
            {
                return this.GetBool("testsMustRunOnMainThread");
            }

            set
            {
                this.SetBool("testsMustRunOnMainThread", value);
            }
        }

        public Collection<string> TargetApplicationArguments
        {
            get
            {
                // Like TestsToSkip, each read yields a new copy of the stored items.
                return this.GetStringCollection("targetApplicationArguments");
            }

            set
            {
                this.SetStringCollection("targetApplicationArguments", value);
            }
        }

        public bool GatherLocalizableStringsData
        {
            get
            {
                return this.GetBool("gatherLocalizableStringsData");
            }

            set
            {
                this.SetBool("gatherLocalizableStringsData", value);
            }
        }

        public string RandomExecutionOrderingSeed
        {
            get
            {
                return this.GetString("randomExecutionOrderingSeed");
            }

            set
            {
                this.SetString("randomExecutionOrderingSeed", value);
            }
        }

        public XctestConfigurationFormat FormatVersion
        {
            get
            {
                // Accepts either the raw int written by this setter or an NSNumber read from an
                // archive.
                return (XctestConfigurationFormat)this.GetInt32("formatVersion");
            }

            set
            {
                // Stored unwrapped, unlike the other int-valued entries: the one-argument
                // constructor unboxes this entry straight to XctestConfigurationFormat, which
                // works on a boxed int but not on an NSNumber.
                this.SetInt32("formatVersion", (int)value, false);
            }
        }

        public Dictionary<string, object> TestApplicationDependencies
        {
            get
            {
                return this.GetDictionary("testApplicationDependencies");
            }

            set
            {
                this.SetDictionary("testApplicationDependencies", value);
            }
        }

        public string BridgedProcessAutomationFrameworkPath
        {
            get
            {
                return this.GetString("bridgedProcessAutomationFrameworkPath");
            }

            set
            {
                this.SetString("bridgedProcessAutomationFrameworkPath", value);
            }
        }

        public XCTAttachmentLifetime SystemAttachmentLifetime
        {
            get
            {
                // SetInt32 stores this value wrapped as a property list number, which GetInt32
                // unwraps; a raw int, such as one read back from a file, is cast directly.
                return (XCTAttachmentLifetime)this.GetInt32("systemAttachmentLifetime");
            }

            set
            {
                this.SetInt32("systemAttachmentLifetime", (int)value, true);
            }
        }

        public bool EmitOSLogs
        {
            get
            {
                return this.GetBool("emitOSLogs");
            }

            set
            {
                this.SetBool("emitOSLogs", value);
            }
        }

        public bool TestsDrivenByIDE
        {
            get
            {
                return this.GetBool("testsDrivenByIDE");
            }

            set
            {
                this.SetBool("testsDrivenByIDE", value);
            }
        }

        public Dictionary<string, object> TargetApplicationEnvironment
        {
            get
            {
                return this.GetDictionary("targetApplicationEnvironment");
            }

            set
            {
                this.SetDictionary("targetApplicationEnvironment", value);
            }
        }

        public string AutomationFrameworkPath
        {
            get
            {
                return this.GetString("automationFrameworkPath");
            }

            set
            {
                this.SetString("automationFrameworkPath", value);
            }
        }

        public int TestExecutionOrdering
        {
            get
            {
                return this.GetInt32("testExecutionOrdering");
            }

            set
            {
                // Written wrapped as a property list number, which the getter unwraps back to an
                // int.
                this.SetInt32("testExecutionOrdering", value, true);
            }
        }

        public string TestApplicationUserOverrides
        {
            get
            {
                return this.GetString("testApplicationUserOverrides");
            }

            set
            {
                this.SetString("testApplicationUserOverrides", value);
            }
        }

        public XCTAttachmentLifetime UserAttachmentLifetime
        {
            get
            {
                return (XCTAttachmentLifetime)this.GetInt32("userAttachmentLifetime");
            }

            set
            {
                this.SetInt32("userAttachmentLifetime", (int)value, true);
            }
        }

        /// <summary>
        /// Class chain reported through IClassInformation, most derived first.
        /// </summary>
        public IEnumerable<string> ClassNames
        {
            get
            {
                return new string[] { "XCTestConfiguration", "NSObject" };
            }
        }

        IEnumerable<string> IPreserializeValues.Values
        {
            get
            {
                // The ContainsKey test short-circuits so FormatVersion is only read when the entry
                // exists, avoiding KeyNotFoundException. No entry or Version1 gives the four-key
                // list; any other version gives the eleven-key list. For example, a file whose
                // dictionary lacks "formatVersion" was defaulted as Version1 by the constructor
                // and lands in the first list here as well.
                if (!this.ContainsKey("formatVersion") || this.FormatVersion == XctestConfigurationFormat.Version1)
                {
                    return new string[] { "testBundleURL", "sessionIdentifier", "productModuleName", "aggregateStatisticsBeforeCrash" };
                }

                return new string[] { "formatVersion", "testBundleURL", "targetApplicationArguments", "targetApplicationEnvironment", "sessionIdentifier", "testApplicationDependencies", "productModuleName", "aggregateStatisticsBeforeCrash", "automationFrameworkPath", "defaultTestExecutionTimeAllowance", "IDECapabilities" };
            }
        }

        public static XctestConfiguration Open(string fileName)
        {
            // The file is closed when Open returns or throws, since the configuration keeps only
            // the parsed values.
            using (Stream stream = File.OpenRead(fileName))
            {
                return Open(stream);
            }
        }

        public static XctestConfiguration Open(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The stream must hold a binary property list, which Parse reads into a Claunia
            // NSObject tree before the keyed archive in it is unarchived. The cast requires the
            // archive root to come back as Dictionary<string, object>; any other root raises
            // InvalidCastException.
            var nsObject = BinaryPropertyListParser.Parse(stream);
            var dictionary = (Dictionary<string, object>)NSKeyedUnarchiver.Unarchive(nsObject);

            // The one-argument constructor takes the format from the archived "formatVersion"
            // entry, so a file without it is treated as Version1 and gets Version1 defaults.
            return new XctestConfiguration(dictionary);
        }

        public void Save(Stream stream, NSKeyedArchiveOrder order = NSKeyedArchiveOrder.Default)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The whole instance is archived, including any converted values that earlier getter
            // calls wrote back into entries; order is passed to the archiver unchanged.
            var dictionary = NSKeyedArchiver.FromObject(this, null, order);
            var writer = new BinaryPropertyListWriter(
                stream,
                0,
                new AddObjectEqualityComparer(false),
                new GetObjectEqualityComparer())
            {
                ReuseObjectIds = false,
            };
            // Save does not dispose the stream, so the caller keeps ownership of it.
            writer.Write(dictionary);
        }

        private void SetString(string key, string value)
        {
            this[key] = value;
        }

        private string GetString(string key)
        {
            // A null entry casts to null and an entry of another type raises InvalidCastException;
            // a missing key throws KeyNotFoundException.
            return (string)this[key];
        }

        private void SetGuid(string key, Guid value)
        {
            // The Guid is wrapped in an NSUuid for archiving; GetGuid performs the reverse
            // conversion.
            this[key] = new NSUuid(value);
        }

        private Guid GetGuid(string key)
        {
            // A value in dictionary form is decoded once through NSUuid and the resulting Guid
            // written back, so later reads skip the conversion and the entry then holds a plain
            // Guid instead of its archive form.
            if (this[key] is Dictionary<string, object>)
            {
                var nsuuid = new NSUuid((Dictionary<string, object>)this[key]);
                this[key] = nsuuid.Value;
            }

            // Unboxing needs a boxed Guid here; any other stored type raises InvalidCastException.
            return (Guid)this[key];
        }

        private void SetBool(string key, bool value)
        {
            this[key] = value;
        }

        private bool GetBool(string key)
        {
            // Unboxes directly, so the key must exist and hold a boxed bool.
            return (bool)this[key];
        }

        private void SetInt32(string key, int value, bool asNsNumber = true)
        {
            if (asNsNumber)
            {
                // Claunia's NSObject.Wrap on a long yields an NSNumber; for example 1 becomes an
                // integer NSNumber that GetInt32 turns back into 1 through ToInt.
                this[key] = Claunia.PropertyList.NSObject.Wrap((long)value);
            }
            else
            {
                this[key] = value;
            }
        }

        private int GetInt32(string key)
        {
            // Handles both forms SetInt32 can store: an NSNumber when asNsNumber is true, or a raw
            // int.
            if (this[key] is Claunia.PropertyList.NSNumber number)
            {
                return number.ToInt();
            }

            // Unboxing requires exactly an int; a boxed long raises InvalidCastException.
            return (int)this[key];
        }

        private void SetInt64(string key, long value)
        {
            this[key] = value;
        }

        private long GetInt64(string key)
        {
            // Unboxing requires exactly a boxed long, as SetInt64 stores.
            return (long)this[key];
        }

        private void SetStringCollection(string key, Collection<string> value)
        {
            if (value == null)
            {
                // A null collection is stored as a null entry, which GetStringCollection reads
                // back as null.
                this[key] = value;
            }
            else
            {
                // Items are copied into a new Collection<object>, the element type
                // GetStringCollection tests for; a Collection<string> stored directly would fail
                // that test because generic classes are not covariant.
                Collection<object> collection = new Collection<object>();
                foreach (string item in value)
                {
                    collection.Add(item);
                }

                this[key] = collection;
            }
        }

        private Collection<string> GetStringCollection(string key)
        {
            // Missing and null entries both read as null, unlike the scalar getters, which throw
            // on a missing key.
            if (!this.ContainsKey(key) || this[key] == null)
            {
                return null;
            }

            // Each item is cast to string, so a non-string element raises InvalidCastException,
            // and a new collection is built on every call.
            if (this[key] is Collection<object> value)
            {
                Collection<string> strings = new Collection<string>();
                foreach (object item in value)
                {
                    strings.Add((string)item);
                }

                return strings;
            }

            // Reached when the entry holds any other type, such as a List<object> or an array;
            // only Collection<object> passes the test above.
            throw new InvalidOperationException($"The value stored for '{key}' is not a string collection.");
        }

        private void SetUri(string key, Uri value)
        {
            if (value != null)
            {
                // Wrapped in NSUrl for archiving; GetUri converts dictionary-form values back.
                this[key] = new NSUrl(value);
            }
            else
            {
                this[key] = null;
            }
        }

        private Uri GetUri(string key)
        {
            if (!this.ContainsKey(key) || this[key] == null)
            {
                return null;
            }

            // A dictionary-form value is decoded through NSUrl once and the Uri written back into
            // the entry, so later reads cast it directly.
            if (this[key] is Dictionary<string, object>)
            {
                NSUrl url = new NSUrl((Dictionary<string, object>)this[key]);
                this[key] = url.Value;
            }

            return (Uri)this[key];
        }

        private Dictionary<string, object> GetDictionary(string key)
        {
            if (!this.ContainsKey(key) || this[key] == null)
            {
                return null;
            }

            // Plain dictionaries are wrapped once and stored back, so repeated calls return the
            // same object; the three wrapper types, including XCTCapabilities, are returned as
            // they are.
            if (this[key] is Dictionary<string, object> && !(this[key] is InstrumentsDictionary || this[key] is InstrumentsMutableDictionary || this[key] is XCTCapabilities))
            {
                this[key] = new InstrumentsDictionary((Dictionary<string, object>)this[key]);
            }

            return (Dictionary<string, object>)this[key];
        }

        private void SetDictionary(string key, Dictionary<string, object> value)
        {
            // Null and the three wrapper types are stored as given; any other dictionary is
            // wrapped in a new InstrumentsDictionary, which is what GetDictionary later returns.
            if (value == null || value is InstrumentsDictionary || value is InstrumentsMutableDictionary || value is XCTCapabilities)
            {
                this[key] = value;
            }
            else
            {
                this[key] = new InstrumentsDictionary(value);
            }
        }
    }
}
