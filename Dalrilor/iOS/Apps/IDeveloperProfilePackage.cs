using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Holds the certificates, development identities and provisioning profiles used for signing,
    /// and the named entries they are stored in. Because it is IDisposable, callers should dispose
    /// it, typically with a using block. ReadOnly tells callers whether the add and delete members
    /// are meant to be used on this package.
    /// </summary>
    public interface IDeveloperProfilePackage : IDisposable
    {
        /// <summary>
        /// Gets a list of all current provisioning profiles.
        /// </summary>
        IEnumerable<IProvisioningProfile> AllProvisioningProfiles { get; }

        /// <summary>
        /// Gets a list of all certificates with a working developer identity.
        /// </summary>
        IEnumerable<CertificateSummary> IdentitySummaries { get; }

        /// <summary>
        /// Gets the default certificate to use for signing.
        /// </summary>
        X509Certificate2 DefaultDevelopmentIdentity { get; }

        /// <summary>
        /// Gets a value indicating if a package is read-only or not.
        /// </summary>
        bool ReadOnly { get; }

        /// <summary>
        /// Gets a list of provisioning profiles for the specified certificate.
        /// </summary>
        /// <param name="certificate">
        /// The certificate for which to retrieve the provisioning profiles.
        /// </param>
        /// <returns>
        /// An <see cref="IEnumerable{IProvisioningProfile}"/> which contains all provisioning profiles
        /// for the specified certificate.
        /// </returns>
        IEnumerable<IProvisioningProfile> GetProvisioningProfiles(X509Certificate2 certificate);

        /// <summary>
        /// Adds a provisioning profile to the package.
        /// </summary>
        /// <param name="stream">
        /// A <see cref="Stream"/> pointing to a provisioning profile.
        /// </param>
        IProvisioningProfile AddProvisioningProfile(Stream stream);

        /// <summary>
        /// Deletes a provisioning profile.
        /// </summary>
        /// <param name="profile">
        /// The provisioning profile which should be deleted.
        /// </param>
        void DeleteProvisioningProfile(IProvisioningProfile profile);

        /// <summary>
        /// Deletes a provisioning profile.
        /// </summary>
        /// <param name="uuid">
        /// The uuid of the provisioning profile that should be deleted.
        /// </param>
        void DeleteProvisioningProfile(Guid uuid);

        /// <summary>
        /// Adds a certificate to the appller database.
        /// </summary>
        CertificateSummary AddCertificate(X509Certificate2 certificate);

        /// <summary>
        /// Deletes a certificate from the appller database.
        /// </summary>
        /// <param name="thumbprint">
        /// The thumbprint of the certificate to delete.
        /// </param>
        void DeleteCertificate(string thumbprint);

        /// <summary>
        /// Deletes the entry with the specified file name from the appller database.
        /// </summary>
        /// <param name="name">
        /// The name of the entry to delete.
        /// </param>
        void DeleteEntry(string name);

        /// <summary>
        /// Creates a new entry in the appller database.
        /// </summary>
        /// <param name="name">
        /// The name of the entry to create.
        /// </param>
        /// <param name="stream">
        /// A <see cref="Stream"/> which contains the file contents to add to the database.
        /// </param>
        void CreateEntry(string name, Stream stream);

        /// <summary>
        /// Looks up a development identity by certificate serial number. The parameter defaults to
        /// null, so callers may leave it out; which identity a null serial number selects is up to
        /// the implementation.
        /// </summary>
        X509Certificate2 GetIdentity(string serialNumber = null);

        /// <summary>
        /// Gets a development identity by its thumbprint.
        /// </summary>
        /// <param name="thumbprint">
        /// The thumbprint of the development identity to retrieve.
        /// </param>
        /// <returns>
        /// The development identity with the specified thumbprint or <c>null</c> if no
        /// such identity exists.
        /// </returns>
        X509Certificate2 GetIdentityByThumbprint(string thumbprint);

        /// <summary>
        /// Gets a provisioning profile by its Uuid.
        /// </summary>
        /// <param name="provisioningProfileId">
        /// The Uuid of the provisioning profile.
        /// </param>
        /// <returns>
        /// The provisioning profile with the specified Uuid.
        /// </returns>
        IProvisioningProfile GetProvisioningProfile(Guid provisioningProfileId);
    }
}
