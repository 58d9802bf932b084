/*
 * Builds the status report as JSON-serialized properties, all gathered once in the constructor. It
 * covers build and runtime details, the OS name and architecture, native library and developer
 * disk availability, license state, machine id, and the Android signing fingerprint. It also
 * records one test-server version per target OS and the resolved paths of the iproxy and adb
 * tools. Lookups that fail for licensing reasons, or because a tool path cannot be resolved, leave
 * gaps instead of failing construction.
 */
using Newtonsoft.Json;
using Dalrilor.Common;
using Dalrilor.Common.Licensing;
using Dalrilor.Devices.Android;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Dalrilor.Devices.iOS;
using Dalrilor.Automation.Calabash.Android;
using System.Runtime.InteropServices;

namespace Dalrilor.WebDriver.Models
{
    public class Status
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Status"/> class.
        /// </summary>
        public Status(LicenseInformation licenseInformation, ISettings settings, AutomationOrchestratorFactory automationOrchestratorFactory)
        {
            if (licenseInformation == null)
            {
                throw new ArgumentNullException(nameof(licenseInformation));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (automationOrchestratorFactory == null)
            {
                throw new ArgumentNullException(nameof(automationOrchestratorFactory));
            }

            // The build details come from the executing assembly's version, file version and
            // compile date.
            this.Build = new Build()
            {
                Version = ApplicationInformation.ExecutingAssemblyVersion.ToString(),
                FileVersion = ApplicationInformation.ExecutingAssemblyFileVersion,
                Time = ApplicationInformation.CompileDate
            };

            // Arch reflects the OS architecture, not the running process; see
            // GetProcessorArchitecture.
            this.Os = new Os()
            {
                Name = System.Runtime.InteropServices.RuntimeInformation.OSDescription,
                Arch = GetProcessorArchitecture()
            };

            this.Framework = System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;

            this.Dependencies = new Dependencies()
            {
                LibMobileDeviceInstalled = iMobileDevice.LibiMobileDevice.Instance.LibraryFound,
                InstalledDeveloperDisks = DeveloperImage.List(settings.DeveloperDiskDir).Select(d => d?.ToString())
            };

            // LicenseExpires is null when there is no current license.
            this.LicenseExpires = licenseInformation.Current?.Expires;
            this.LicenseErrors = licenseInformation.LicenseErrors;
            this.ComputerId = Dalrilor.Common.Licensing.ComputerId.CalculateComputerId();
            this.AndroidFingerprint = DefaultKeystore.DefaultCertificateFingerpint;

            this.TestServerVersions = new Dictionary<MobileOperatingSystem, string>();

            // The first orchestrator for each operating system wins; later ones targeting the same
            // OS are skipped without reading their version.
            foreach (IAutomationOrchestrator provider in automationOrchestratorFactory.Orchestrators)
            {
                if (!this.TestServerVersions.ContainsKey(provider.TargetOperatingSystem))
                {
                    // A LicenseException leaves that OS out of the map; any other exception
                    // escapes the constructor.
                    try
                    {
                        this.TestServerVersions.Add(provider.TargetOperatingSystem, provider.CurrentTestServerVersionNumber);
                    }
                    catch (LicenseException)
                    {
                        // A user does not need a testserver license to determine the version number,
                        // so we don't need to worry if that fails.
                    }
                }
            }

            Files = new Dictionary<string, FileStatus>();

            if (settings != null)
            {
                // The resolvers are passed as delegates so that GetFileStatus can catch their
                // exceptions and record a null entry instead.
                Files.Add("iproxy", GetFileStatus(MobileDeviceDotNet.GetProxyPath));
                Files.Add("adb", GetFileStatus(PlatformTools.GetAdbPath));
            }
        }

        [JsonProperty("build")]
        public Build Build { get; set; }

        [JsonProperty("os")]
        public Os Os { get; set; }

        [JsonProperty("framework")]
        public string Framework { get; set; }

        [JsonProperty("dependencies")]
        public Dependencies Dependencies { get; set; }

        [JsonProperty("licenseExpires")]
        public DateTimeOffset? LicenseExpires { get; set; }

        [JsonProperty("licenseErrors")]
        public string[] LicenseErrors { get; set; }

        [JsonProperty("machineId")]
        public string ComputerId { get; set; }

        [JsonProperty("testServerVersions")]
        public Dictionary<MobileOperatingSystem, string> TestServerVersions { get; set; }

        [JsonProperty("files")]
        public Dictionary<string, FileStatus> Files { get; set; }

        [JsonProperty("androidFingerprint")]
        public string AndroidFingerprint { get; set; }

        /// <summary>
        /// Maps the OS architecture onto ProcessorArchitecture. Arm and Arm64 both become Arm, and
        /// any other value becomes None; for example, a 32-bit process on a 64-bit x86 OS reports
        /// Amd64.
        /// </summary>
        public static ProcessorArchitecture GetProcessorArchitecture()
        {
            switch (System.Runtime.InteropServices.RuntimeInformation.OSArchitecture)
            {
                case Architecture.Arm:
                case Architecture.Arm64:
                    return ProcessorArchitecture.Arm;
                case Architecture.X64:
                    return ProcessorArchitecture.Amd64;
                case Architecture.X86:
                    return ProcessorArchitecture.X86;
                default:
                    return ProcessorArchitecture.None;
            }
        }

        /// <summary>
        /// Unlike GetProcessorArchitecture, this checks the process architecture, so a 32-bit
        /// process on a 64-bit OS returns false.
        /// </summary>
        private static bool Is64Bit()
        {
            return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == Architecture.Arm64 || System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == Architecture.X64;
        }

        /// <summary>
        /// Returns null when the resolver throws or returns null. Otherwise Path is the full path,
        /// resolved against the current directory when relative, and Found is whether a file (not a
        /// directory) exists at that path.
        /// </summary>
        private static FileStatus GetFileStatus(Func<string> pathResolver)
        {
            string fileName;
            try
            {
                fileName = pathResolver();
            }
            catch (Exception)
            {
                return null;
            }

            if (fileName == null)
            {
                return null;
            }

            return new FileStatus()
            {
                Path = Path.GetFullPath(fileName),
                Found = File.Exists(fileName)
            };
        }
    }
}
