using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Dalrilor.Common;
using Dalrilor.Common.Crypto;
using Dalrilor.iOS;
using Dalrilor.iOS.Apps;
using Dalrilor.Runtime.Properties;
using Dalrilor.Runtime.Validation;

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Represents the iOS package signer settings.
    /// </summary>
    public class iOSSettings : ActiveDataObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="iOSSettings"/> class.
        /// </summary>
        public iOSSettings()
        {
            // Profiles are keyed by profile Id; registering the dictionary as a child passes
            // profile changes up to this object.
            this.Profiles = new ObservableDictionary<string, ProfileSettings>();
            this.RegisterChildDictionary(this.Profiles);
            // DefaultProfile is derived from Profiles, so any change to the dictionary raises a
            // change for DefaultProfile as well.
            this.Profiles.CollectionChanged += (sender, e) => this.OnPropertyChanged(nameof(DefaultProfile));
        }

        /// <summary>
        /// Gets or sets the file name of the file that holds this instance of <see cref="iOSSettings"/>.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets the name of the directory that contains the settings file.
        /// </summary>
        public string DirectoryName
        {
            get
            {
                // A null FileName gives a null directory here.
                return Path.GetDirectoryName(this.FileName);
            }
        }

        /// <summary>
        /// Gets or sets the ID of the default profile.
        /// </summary>
        public string DefaultProfileId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the agent profile.
        /// </summary>
        public string AgentProfileId { get; set; }

        /// <summary>
        /// Gets or sets the default profile.
        /// </summary>
        [Required]
        [ObjectValidator]
        public ProfileSettings DefaultProfile
        {
            get
            {
                // DefaultProfile is null when no id is set or the id has no matching entry, so it
                // is not enough that DefaultProfileId is set.
                if (this.DefaultProfileId != null && Profiles.ContainsKey(DefaultProfileId))
                {
                    return this.Profiles[this.DefaultProfileId];
                }

                return null;
            }

            set
            {
                if (value == null)
                {
                    // Setting null clears only the id; the profile stays in Profiles.
                    this.DefaultProfileId = null;
                }
                else
                {
                    if (string.IsNullOrEmpty(value.Id))
                    {
                        // A profile with no Id is stored under "default", and the Id is written
                        // back onto the profile object.
                        value.Id = "default";
                    }

                    // The indexer replaces any profile already stored under the same Id rather
                    // than throwing on a duplicate.
                    this.Profiles[value.Id] = value;
                    this.DefaultProfileId = value.Id;
                }
            }
        }

        /// <summary>
        /// Gets the collection of registered profiles.
        /// </summary>
        public ObservableDictionary<string, ProfileSettings> Profiles { get; private set; }

        /// <summary>
        /// Ensures that any necessary default values are set.
        /// </summary>
        public void EnsureDefault()
        {
            if (this.DefaultProfile == null)
            {
                // This runs only when no valid default exists; a profile already stored under
                // "default" is reused rather than replaced.
                this.DefaultProfileId = "default";
                if (!this.Profiles.ContainsKey("default"))
                {
                    this.Profiles.Add("default", new RawSettings(this) { Id = "default" });
                }
            }
        }
    }
}

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Describes the properties that control how a test session is set up on an iOS device.
    /// </summary>
    public class OrchestrationSettings : CodeSignSettings, IOrchestrationSettings
    {
        /// <summary>
        /// Gets or sets <see cref="DateTime"/> when the profile was last changed.
        /// </summary>
        /// <remarks>
        /// If an IPA contains multiple projects with the same bundle ID, each signed with a different profile,
        /// this date can be used to pick the "right" profile to use when launching the session.
        /// </remarks>
        public System.DateTime LastModified { get; set; }
    }
}

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Represents an iOS signing profile.
    /// </summary>
    public abstract class ProfileSettings : ActiveDataObject
    {
        private DateTime? lastModified;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileSettings"/> class.
        /// </summary>
        public ProfileSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileSettings"/> class.
        /// </summary>
        /// <param name="parent">The parent object.</param>
        public ProfileSettings(iOSSettings parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            this.Parent = parent;
        }

        /// <summary>
        /// Gets the parent object.
        /// </summary>
        public iOSSettings Parent { get; private set; }
        /// <summary>
        /// Gets or sets the file name of a certificate.
        /// </summary>
        public abstract string FileName { get; set; }

        /// <summary>
        /// Gets a value indicating whether the current file is valid.
        /// </summary>
        public bool InvalidFile
        {
            get
            {
                // Both a missing path and a path to a file that does not exist count as invalid.
                return this.FullFileName == null || !File.Exists(this.FullFileName);
            }
        }

        /// <summary>
        /// Gets the full path to the certificate file.
        /// </summary>
        public string FullFileName
        {
            get
            {
                return SettingsPath.GetFullPath(this.DirectoryName, this.FileName);
            }
        }

        /// <summary>
        /// Gets or sets a unique identifier that identifies this profile.
        /// </summary>
        /// <remarks>
        /// The unique identifier must be of the form <c>[0-9a-zA-Z\_\-]+</c>.</remarks>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the file path of the dylibs to insert.
        /// </summary>
        [FileExistsValidator(FullPathProperty = "FullDylibPath")]
        [FileExtensions(Extensions = ".dylib", ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "ProfileSettingsDylibInvalidExtension")]
        public string Dylib { get; set; }

        /// <summary>
        /// Gets the full path to the dylib file.
        /// </summary>
        public string FullDylibPath
        {
            get
            {
                return SettingsPath.GetFullPath(this.DirectoryName, this.Dylib);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the package should not be resigned.
        /// </summary>
        public bool? NoSign { get; set; }

        /// <summary>
        /// Gets or sets the file path of the root certificate to use.
        /// </summary>
        [FileExistsValidator(FullPathProperty = "FullRootCertificatePath")]
        [FileExtensions(Extensions = ".cer")]
        public string RootCertificatePath { get; set; }

        /// <summary>
        /// Gets the full path to the root certificate.
        /// </summary>
        public string FullRootCertificatePath
        {
            get
            {
                return SettingsPath.GetFullPath(this.DirectoryName, this.RootCertificatePath);
            }
        }

        /// <summary>
        /// Gets the certificate that is used to sign the IPA.
        /// </summary>
        [CertificateValidator]
        public abstract X509Certificate2 Certificate { get; }

        /// <summary>
        /// Gets or sets the time when these settings were last modified.
        /// </summary>
        /// <remarks>
        /// This information can be used to pick a signing configuration
        /// if multiple configurations match.
        /// </remarks>
        public DateTime LastModified
        {
            get
            {
                // An explicitly set time wins; otherwise the certificate file's write time is
                // used, and when that file does not exist the current time is returned.
                if (this.lastModified.HasValue)
                {
                    return this.lastModified.Value;
                }

                // This checks FileName as stored, so a relative name is taken from the current
                // directory, not from the settings folder.
                if (File.Exists(this.FileName))
                {
                    return File.GetLastWriteTime(this.FileName);
                }

                return DateTime.Now;
            }

            set
            {
                this.lastModified = value;
            }
        }

        /// <summary>
        /// Gets the provisioning profile.
        /// </summary>
        [ProvisioningProfileValidator(CertificatePropertyName = "Certificate")]
        public abstract IProvisioningProfile ProvisioningProfile { get; }

        /// <summary>
        /// Gets the directory name of the directory that holds the application settings.
        /// </summary>
        protected string DirectoryName
        {
            get
            {
                // With no parent or an unsaved parent, relative paths are resolved with no base
                // directory.
                if (this.Parent == null || this.Parent.FileName == null)
                {
                    return null;
                }

                return Path.GetDirectoryName(this.Parent.FileName);
            }
        }

        /// <summary>
        /// Gets the <see cref="OrchestrationSettings"/> that relate to these profile settings.
        /// </summary>
        /// <returns>
        /// A <see cref="OrchestrationSettings"/> object.
        /// </returns>
        public OrchestrationSettings GetOrchestrationSettings()
        {
            OrchestrationSettings orchestrationSettings = new OrchestrationSettings();
            orchestrationSettings.LastModified = this.LastModified;
            // A null NoSign counts as false.
            orchestrationSettings.NoSign = this.NoSign.HasValue && this.NoSign.Value;

            if (!string.IsNullOrEmpty(this.Dylib))
            {
                // The dylib stream is opened here and handed over to the orchestration settings,
                // which hold it open.
                orchestrationSettings.Dylib = File.OpenRead(this.FullDylibPath);
            }

            if (!string.IsNullOrEmpty(this.RootCertificatePath))
            {
                // This path is resolved like the other paths, against the settings folder when
                // there is one.
                string rootCertificatePath = this.FullRootCertificatePath;
                orchestrationSettings.RootCertificate = new X509Certificate2(rootCertificatePath);
            }
            else
            {
                orchestrationSettings.RootCertificate = CodeSignSettings.DefaultRootCertificate;
            }

            // The subclass fills in the certificate and provisioning profile before the
            // intermediate certificate is taken from Certificate.
            this.CompleteOrchestrationSettings(orchestrationSettings);

            orchestrationSettings.IntermediateCertificate =
                CodeSignSettings.GetIntermediateCertificate(this.Certificate);

            return orchestrationSettings;
        }

        /// <summary>
        /// Completes the orchestration settings.
        /// </summary>
        /// <param name="value">The orchestration settings to complete.</param>
        protected abstract void CompleteOrchestrationSettings(OrchestrationSettings value);
    }
}

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Represents a <see cref="ProfileSettings"/> object that indicates that the user's Client and Linking certificates should be used.
    /// </summary>
    public class RawSettings : ProfileSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RawSettings"/> class.
        /// </summary>
        public RawSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RawSettings"/> class.
        /// </summary>
        /// <param name="parent">The parent object.</param>
        public RawSettings(iOSSettings parent)
            : base(parent)
        {
        }
        /// <summary>
        /// Gets or sets the file name of a certificate.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "ProfileSettingsPathMissing")]
        [FileExistsValidator(FullPathProperty = "FullFileName", ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "ProfileSettingsFileNotFound")]
        [FileExtensions(Extensions = ".pfx", ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "RawSettingsFileNameInvalidExtension")]
        public override string FileName { get; set; }

        /// <summary>
        /// Gets or sets the password to the file in which the private key is stored.
        /// </summary>
        [CertificatePasswordValidator(CertificatePathPropertyName = "FullFileName", ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "RawSettingsInvalidPassword")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the file path of the provisioning profile.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "RawSettingsProvisioningProfileRequired")]
        [FileExtensions(Extensions = ".mobileprovision", ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "RawSettingsProvisionProfileExtension")]
        [FileExistsValidator(FullPathProperty = "ProvisioningProfileFullPath", ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "RawSettingsProvisionProfileDoesNotExist")]
        public string ProvisioningProfilePath { get; set; }
        /// <summary>
        /// Gets the signing certificate.
        /// </summary>
        [CertificateValidator(SkipCertificateValidationPropertyName = "InvalidFile")]
        public override X509Certificate2 Certificate
        {
            get
            {
                // A missing file gives null instead of an exception, which matches the validator
                // skipping this check when InvalidFile is set.
                if (this.InvalidFile)
                {
                    return null;
                }

                try
                {
                    // A wrong password or a bad file makes the constructor throw
                    // CryptographicException, which is mapped to null here.
                    return new X509Certificate2(this.FullFileName, this.Password);
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the full path to the provisioning profile.
        /// </summary>
        public string ProvisioningProfileFullPath
        {
            get
            {
                return SettingsPath.GetFullPath(this.DirectoryName, this.ProvisioningProfilePath);
            }
        }
        /// <summary>
        /// Gets the provisioning profile.
        /// </summary>
        [ProvisioningProfileValidator(CertificatePropertyName = "Certificate")]
        public override IProvisioningProfile ProvisioningProfile
        {
            get
            {
                string provisioningProfileFullPath = this.ProvisioningProfileFullPath;

                if (provisioningProfileFullPath == null || !File.Exists(provisioningProfileFullPath))
                {
                    return null;
                }

                using (Stream profile = File.OpenRead(provisioningProfileFullPath))
                {
                    // The profile is read while the stream is open; the stream is closed on
                    // return.
                    return (new SignedProvisioningProfile(profile)).Profile;
                }
            }
        }

        /// <summary>
        /// Completes the orchestration settings.
        /// </summary>
        /// <param name="value">The orchestration settings to complete.</param>
        protected override void CompleteOrchestrationSettings(OrchestrationSettings value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Both files are resolved like the other paths, against the settings folder when
            // there is one.
            string profileFile = this.FullFileName;
            string provisioningProfileFile = this.ProvisioningProfileFullPath;

            value.Certificate = PkcsUtilities.OpenPkcs12(profileFile, this.Password);
            using (Stream stream = File.OpenRead(provisioningProfileFile))
            {
                value.ProvisioningProfile = (new SignedProvisioningProfile(stream)).Profile;
            }
        }
    }
}
