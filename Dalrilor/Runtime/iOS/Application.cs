using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime;
using Dalrilor.iOS.Apps;
using Dalrilor.Primitives;

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Represents an iOS application.
    /// </summary>
    public class Application : IApplication
    {
        /// <summary>
        /// Gets the file extensions associated with this application, without the leading period.
        /// </summary>
        public string FileExtension
        {
            // The extension is returned without a leading period, as in "ipa", not ".ipa".
            get { return "ipa"; }
        }

        /// <summary>
        /// Gets the full path of the application.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets the A unique identifier for the application.
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// Gets the version of the application.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets the display name of the application.
        /// </summary>
        public string VersionDisplayName { get; set; }

        /// <summary>
        /// Loads an <see cref="Application"/> from a file path.
        /// </summary>
        /// <param name="path">The full path to the application file.</param>
        /// <returns>An <see cref="Application"/> instance.</returns>
        public static Application Load(string path)
        {
            // The file stream and the IPA package are both open only while the properties are
            // read, and both are closed before the Application is returned.
            using (Stream stream = File.OpenRead(path))
            using (var ipaPackage = IpaFactory.Open(stream))
            {
                return new Application
                {
                    FileName = Path.GetFullPath(path),
                    AppId = ipaPackage.CoreFoundationProperties.BundleIdentifier,
                    Version = ipaPackage.Version,
                    VersionDisplayName = ipaPackage.VersionDisplayName,
                };
            }
        }

        /// <summary>
        /// Gets a string representation of the <see cref="Application"/> object.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents the application object.
        /// </returns>
        public override string ToString()
        {
            return this.AppId + " " + this.Version;
        }
    }
}

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Defines the details of a version of an application under test.
    /// </summary>
    public class ApplicationVersion : IApplicationVersion
    {
        /// <summary>
        /// Gets or sets the unique identifier of the package build.
        /// </summary>
        public Guid PackageBuild { get; set; }
    }
}

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Provides information about an application. The file defined in <see cref="Application.FileName"/>
    /// has been re-signed with a debugging profile.
    /// </summary>
    public class AutomatableApp : Application, IAutomatableApp, IDeployedApp
    {
        /// <summary>
        /// Gets or sets the supported device configurations.
        /// </summary>
        public DeviceConfiguration SupportedConfigurations { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device can download the executable from the server.
        /// </summary>
        public bool CanDownloadFromDevice { get; set; }

        /// <summary>
        /// Gets or sets the version of the test server used. Set this <c>null</c> to use the latest
        /// version.
        /// </summary>
        public string TestServerVersion { get; set; }

        /// <summary>
        /// Gets or sets the path to the test server executable.
        /// </summary>
        public string ExecutablePath { get; set; }

        /// <summary>
        /// Gets or sets the provisioning profile that is used to sign this application.
        /// </summary>
        public System.Guid ProvisioningProfileId { get; set; }

        /// <summary>
        /// Loads an <see cref="AutomatableApp"/> from a file path.
        /// </summary>
        /// <param name="path">The full path to the application file.</param>
        /// <returns>An <see cref="AutomatableApp"/> instance.</returns>
        public static new AutomatableApp Load(string path)
        {
            // Unlike Application.Load, this never opens the file, so AppId and Version stay null
            // and the path is stored exactly as given.
            return new AutomatableApp
            {
                FileName = path
            };
        }
    }
}

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Represents a crash report binary image.
    /// </summary>
    public class CrashReportBinaryImage
    {
        /// <summary>
        /// Gets or sets the address start of the crash report binary image.
        /// </summary>
        public uint AddressStart { get; set; }

        /// <summary>
        /// Gets or sets the address end of the crash report binary image.
        /// </summary>
        public uint AddressEnd { get; set; }

        /// <summary>
        /// Gets or sets the binary image file name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the binary image code type.
        /// </summary>
        public string CodeType { get; set; }

        /// <summary>
        /// Gets or sets the binary image hash.
        /// </summary>
        public string Hash { get; set; }

        /// <summary>
        /// Gets or sets the binary image path.
        /// </summary>
        public string Path { get; set; }
    }
}

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Represents a crash report details which is generated when a crash occurs.
    /// </summary>
    public class CrashReportDetails
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CrashReportDetails"/> class.
        /// </summary>
        public CrashReportDetails()
        {
            // The collections are created here and have private setters, so callers always add to
            // them and never see null.
            this.ExceptionCodes = new Collection<ulong>();
            this.BinaryImages = new Collection<CrashReportBinaryImage>();
            this.Threads = new Collection<CrashReportThread>();
        }

        /// <summary>
        /// Gets or sets incident unique identifier of the  crash report.
        /// </summary>
        public Guid IncidentIdentifier { get; set; }

        /// <summary>
        /// Gets or sets crash reporter identifier of the crash report.
        /// </summary>
        public string CrashReporterKey { get; set; }

        /// <summary>
        /// Gets or sets device hardware information of the device where crash occurred.
        /// </summary>
        public string HardwareModel { get; set; }

        /// <summary>
        /// Gets or sets process name of the crash report.
        /// </summary>
        public string Process { get; set; }

        /// <summary>
        /// Gets or sets path of the crash report.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets bundle identifier of the crash report.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets version of the crash report.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Gets or sets code type of the crash report.
        /// </summary>
        public string CodeType { get; set; }

        /// <summary>
        /// Gets or sets parent process name of the crash report.
        /// </summary>
        public string ParentProcess { get; set; }

        /// <summary>
        /// Gets or sets date when crash report occurred.
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Gets or sets time when crashed process launched.
        /// </summary>
        /// <remarks>
        /// Launch time might be unavailable in some cases in crash report.
        /// </remarks>
        public DateTime LaunchTime { get; set; }

        /// <summary>
        /// Gets or sets operating system version of the crash report.
        /// </summary>
        public string OsVersion { get; set; }

        /// <summary>
        /// Gets or sets a value of the crash report header row.
        /// </summary>
        public int ReportVersion { get; set; }

        /// <summary>
        /// Gets or sets exception type of the crash report.
        /// </summary>
        public string ExceptionType { get; set; }

        /// <summary>
        /// Gets or sets list of exception codes of the crash report.
        /// </summary>
        public Collection<ulong> ExceptionCodes { get; private set; }

        /// <summary>
        /// Gets or sets index of the thread that triggered event for the crash report.
        /// </summary>
        public int TriggeredByThread { get; set; }

        /// <summary>
        /// Gets or sets system syslogs when crash occurred.
        /// </summary>
        public string FilteredSyslog { get; set; }

        /// <summary>
        /// Gets or sets details of the dynamic linker error that caused the crash.
        /// </summary>
        public string DydlErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets collection of threads in the crash report.
        /// </summary>
        public Collection<CrashReportThread> Threads { get; private set; }

        /// <summary>
        /// Gets or sets collection of binary images in the crash report.
        /// </summary>
        public Collection<CrashReportBinaryImage> BinaryImages { get; private set; }
    }
}

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Represents a function call that occurs in the call stack of a crash report binary thread.
    /// </summary>
    public class CrashReportFunctionCall
    {
        /// <summary>
        /// Gets or sets frame number of the function call.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets module name of the function call.
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Gets or sets end address of the function call.
        /// </summary>
        public uint ModuleAddressEnd { get; set; }

        /// <summary>
        /// Gets or sets start address of the function call.
        /// </summary>
        public uint ModuleAddressStart { get; set; }

        /// <summary>
        /// Gets or sets offset of the function call.
        /// </summary>
        public object Offset { get; set; }

        /// <summary>
        /// Returns a string with the data of the <see cref="CrashReportFunctionCall"/> call stack.
        /// </summary>
        /// <returns>A <see cref="string"/> with the data of the function call.</returns>
        public override string ToString()
        {
            // The id is left-aligned in 4 columns and the module name in 30; for example id 3 and
            // module "UIKit" give "3   UIKit" padded to 30, then a tab and the addresses in
            // decimal.
            return string.Format("{0,-4}{1,-30}\t{2} {3} + {4}", this.Id, this.ModuleName, this.ModuleAddressStart, this.ModuleAddressEnd, this.Offset);
        }
    }
}

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Represents a thread in a crash report.
    /// </summary>
    public class CrashReportThread
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CrashReportThread"/> class.
        /// </summary>
        public CrashReportThread()
        {
            // The frame list and thread state are created up front so a parsed thread never holds
            // null for either.
            this.FunctionCalls = new Collection<CrashReportFunctionCall>();
            this.ThreadState = new CrashReportThreadState();
        }

        /// <summary>
        /// Gets or sets dispatch queue name for the crash report thread.
        /// </summary>
        public string DispatchQueue { get; set; }

        /// <summary>
        /// Gets or sets thread name for the crash report thread.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets collection of function calls in the thread stack trace.
        /// </summary>
        public Collection<CrashReportFunctionCall> FunctionCalls { get; private set; }

        /// <summary>
        /// Gets or sets boolean value to check whether the thread has been crashed or not.
        /// </summary>
        public bool Crashed { get; set; }

        /// <summary>
        /// Gets or sets thread state details for the crash report thread.
        /// </summary>
        public CrashReportThreadState ThreadState { get; private set; }

        /// <summary>
        /// Gets or sets thread index of the crash report thread.
        /// </summary>
        public int Id { get; set; }
    }
}

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Represents a crash report thread state which contains register details of a thread at the time of crash.
    /// </summary>
    public class CrashReportThreadState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CrashReportThreadState"/> class.
        /// </summary>
        public CrashReportThreadState()
        {
            // Register names map to 32-bit values, and a name can appear only once.
            this.Registers = new Dictionary<string, uint>();
        }

        /// <summary>
        /// Gets or sets architecture of crash report thread.
        /// </summary>
        public string Architecture { get; set; }

        /// <summary>
        /// Gets or sets bitness of thread at the time of crash.
        /// </summary>
        public int Bitness { get; set; }

        /// <summary>
        /// Gets or sets dictionary of register details of the crash report thread.
        /// </summary>
        public Dictionary<string, uint> Registers { get; private set; }
    }
}
