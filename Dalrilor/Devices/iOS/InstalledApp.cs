using Claunia.PropertyList;
using Dalrilor.iOS.Apps;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Represents a native iOS application and provides access to the properties described in http://www.mactech.com/articles/mactech/Vol.21/21.11/iOSAppMetadata/index.html.
    /// </summary>
    public class InstalledApp : PropertyList, IInstalledApp
    {
        /// <summary>
        /// Each wrapper is created on first access and cached. All of them share this Dictionary
        /// and its ReadOnly flag, so changes through one are seen by the others.
        /// </summary>
        private CoreFoundationPropertyList coreFoundationProperties;
        private DeveloperPropertyList developerProperties;
        private LaunchServicesPropertyList launchServicesProperties;
        private iOSPropertyList iOSProperties;
        private DalrilorPropertyList dalrilorProperties;
        private Entitlements entitlements;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstalledApp"/> class.
        /// </summary>
        /// <param name="dict">
        /// the dictionary containing the property list for this native iOS application. Typically,
        /// this dictionary is parsed from an Info.plist file.
        /// </param>
        /// <remarks>
        /// <paramref name="dict" /> is set to read-only state.
        /// </remarks>
        public InstalledApp(NSDictionary dict)
            : base(dict, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstalledApp"/> class.
        /// </summary>
        /// <param name="stream">
        /// An ASCII XML file containing the Info.plist file of the native iOS application.
        /// </param>
        /// <remarks>
        /// The resulting <see cref="InstalledApp"/> object is in read-only state.
        /// </remarks>
        public InstalledApp(Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstalledApp"/> class.
        /// </summary>
        /// <param name="dict">
        /// the dictionary containing the property list for this native iOS application. Typically,
        /// this dictionary is parsed from an Info.plist file.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether <paramref name="dict" /> should be set to read-only mode. If <c>true</c>, it cannot
        /// be changed anymore.
        /// </param>
        public InstalledApp(NSDictionary dict, bool readOnly)
            : base(dict, readOnly)
        {
        }

        /// <summary>
        /// Gets the <see cref="CoreFoundationPropertyList"/> object which wraps the properties in this
        /// <see cref="InstalledApp"/> related to the core foundation. The object supports read-only
        /// access to the properties.
        /// </summary>
        public CoreFoundationPropertyList CoreFoundationProperties => coreFoundationProperties ?? (coreFoundationProperties = new CoreFoundationPropertyList(Dictionary, ReadOnly));

        /// <summary>
        /// Gets the <see cref="DeveloperPropertyList"/> object which wraps the properties in this
        /// <see cref="InstalledApp"/> related to development. The object supports read-only access
        /// to the properties.
        /// </summary>
        public DeveloperPropertyList DeveloperProperties => developerProperties ?? (developerProperties = new DeveloperPropertyList(Dictionary, ReadOnly));

        /// <summary>
        /// Gets the <see cref="LaunchServicesPropertyList"/> object which wraps the properties in this
        /// <see cref="InstalledApp"/> releated to Innear LaunchServices. The object supports read-only
        /// access to the properties.
        /// </summary>
        public LaunchServicesPropertyList LaunchServicesProperties => launchServicesProperties ?? (launchServicesProperties = new LaunchServicesPropertyList(Dictionary, ReadOnly));

        /// <summary>
        /// Gets the <see cref="iOSPropertyList"/> object which wraps the properties in this
        /// <see cref="InstalledApp"/> related to iOS. The object supports read-only access to
        /// the properties.
        /// </summary>
        public iOSPropertyList IOSProperties => iOSProperties ?? (iOSProperties = new iOSPropertyList(Dictionary, ReadOnly));

        /// <summary>
        /// Gets the <see cref="DalrilorPropertyList"/> object which wraps the properties in this
        /// <see cref="InstalledApp"/> which are specific to Dalrilor. The object supports read-only
        /// access to the properties.
        /// </summary>
        public DalrilorPropertyList DalrilorProperties => dalrilorProperties ?? (dalrilorProperties = new DalrilorPropertyList(Dictionary, ReadOnly));

        /// <summary>
        /// Gets the <see cref="Entitlements"/> object which wraps the properties in this
        /// <see cref="InstalledApp"/> which are specific to entitlements. The object supports read-only
        /// access to the properties. If the property list does not have any entitlements, the value
        /// is <c>null</c>.
        /// </summary>
        public virtual Entitlements Entitlements
        {
            get
            {
                if (this.entitlements == null)
                {
                    // A non-dictionary value under "Entitlements" yields null, the same as a
                    // missing key.
                    var dict = this.Dictionary.ContainsKey("Entitlements") ? this.Dictionary["Entitlements"] as NSDictionary : null;
                    if (dict != null)
                    {
                        // While the key is missing, the lookup is retried on every access, so
                        // entitlements added later to a writable list are picked up.
                        this.entitlements = new Entitlements(dict, this.ReadOnly);
                    }
                }

                return this.entitlements;
            }
        }

        /// <summary>
        /// Gets or sets the path to the iOS application on the file system.
        /// </summary>
        public virtual string Path
        {
            get => this.GetString("Path");
            set => this.SetString("Path", value);
        }

        /// <summary>
        /// Gets or sets the sequence number of the package state.
        /// </summary>
        public long SequenceNumber
        {
            // Reads with GetInt16 but writes with SetLong, so values written outside the Int16
            // helper's range may not round-trip.
            get => this.GetInt16("SequenceNumber");
            set => this.SetLong("SequenceNumber", value);
        }

        /// <summary>
        /// Gets or sets the signer identity of the iOS application.
        /// </summary>
        public string SignerIdentity
        {
            get => this.GetString("SignerIdentity");
            set => this.SetString("SignerIdentity", value);
        }

        /// <summary>
        /// Gets all the environment variables that are set as part of the <see cref="PropertyList"/> under 
        /// the key "EnvironmentVariables".
        /// </summary>
        public ReadOnlyDictionary<string, object> EnvironmentVariables => this.GetDictionary("EnvironmentVariables");

        /// <summary>
        /// Gets a value indicating whether the native iOS application is upgradeable.
        /// </summary>
        public bool IsUpgradeable => this.GetBoolean("IsUpgradeable");

        /// <summary>
        /// Gets a value indicating whether the native iOS application's profile has been validated.
        /// </summary>
        public bool ProfileValidated => this.GetBoolean("ProfileValidated");

        /// <summary>
        /// Gets or sets the container path of the native iOS application.
        /// </summary>
        public string Container
        {
            get => this.GetString("Container");
            set => this.SetString("Container", value);
        }

        /// <summary>
        /// Gets or sets the application type of the native iOS application.
        /// </summary>
        public string ApplicationType
        {
            get => this.GetString("ApplicationType");
            set => this.SetString("ApplicationType", value);
        }

        /// <summary>
        /// Gets or sets an opaque identifier, turned into a code signing identifier when signing.
        /// </summary>
        public string CodeInfoIdentifier
        {
            get => this.GetString("CodeInfoIdentifier");
            set => this.SetString("CodeInfoIdentifier", value);
        }

        /// <summary>
        /// Gets the CFBundle Identifier of the native iOS application. This property is equal to the
        /// <see cref="CoreFoundationPropertyList.BundleIdentifier"/> property.
        /// </summary>
        public string BundleIdentifier => this.CoreFoundationProperties.BundleIdentifier;

        /// <summary>
        /// Reads through the cached core foundation wrapper, like BundleIdentifier.
        /// </summary>
        public string BundleExecutable => this.CoreFoundationProperties.BundleExecutable;

        /// <summary>
        /// Returns a string that represents the current object. Returns the name
        /// and version of the app.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Example: "Safari (com.apple.mobilesafari)".
            return $"{this.CoreFoundationProperties.BundleName} ({this.CoreFoundationProperties.BundleIdentifier})";
        }
    }
}
