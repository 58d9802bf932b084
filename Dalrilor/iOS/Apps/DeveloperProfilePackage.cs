/*
 * Wraps an archive-backed package that stores signing certificates under developer/identities and
 * provisioning profiles under developer/profiles, loading each kind lazily on first read and
 * caching it in memory. Identities are decrypted with Password, and a failed decryption of every
 * entry marks them inaccessible until the password changes. Two dictionaries map thumbprints and
 * profile UUIDs to archive entry names, so add and delete can keep the archive, the cached
 * collections and the maps in step. Every archive access takes a lock on Archive, and add and
 * delete methods first force the lazy load so the maps are filled before they are consulted.
 */
using Claunia.PropertyList;
using Dalrilor.Primitives;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// A developer profile package, containing signing identities and provisioning profiles.
    /// </summary>
    public class DeveloperProfilePackage : Dalrilor.Common.AppPackages.Package, IDeveloperProfilePackage
    {
        #region Public properties

        /// <summary>
        /// Opens the package read-only and passes false in the base slot that the four-argument
        /// constructor fills with ownsStream, so the caller keeps responsibility for closing the
        /// stream.
        /// </summary>
        public DeveloperProfilePackage(Stream stream, string password)
            : this(stream, password, true)
        {
        }

        public DeveloperProfilePackage(Stream stream, string password, bool readOnly)
            : base(stream, readOnly, false)
        {
            this.Password = password;
        }

        public DeveloperProfilePackage(Stream stream, string password, bool readOnly, bool ownsStream)
            : base(stream, readOnly, ownsStream)
        {
            this.Password = password;
        }

        /// <summary>
        /// Any read throws NotSupportedException, after the disposed check has run first.
        /// </summary>
        public override DeviceConfiguration SupportedConfigurations
        {
            get
            {
                this.EnsureNotDisposed();
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The password for accessing the developer identities.
        /// </summary>
        public string Password
        {
            get
            {
                this.EnsureNotDisposed();
                return this.password;
            }

            set
            {
                this.EnsureNotDisposed();

                // A different password clears the inaccessible flag so the next Identities read
                // retries decryption; identities already loaded are kept and are not reloaded.
                if (this.password != value)
                {
                    this.password = value;
                    this.identitiesInaccessible = false;
                }
            }
        }

        /// <summary>
        /// Returns null when an earlier load failed for the current password, an empty collection
        /// when no identity entries exist, and otherwise the cached collection, which later Add and
        /// Delete calls change in place.
        /// </summary>
        public IEnumerable<X509Certificate2> Identities
        {
            get
            {
                this.EnsureNotDisposed();

                if (this.identities == null && !this.identitiesInaccessible)
                {
                    // The collection is created before loading so certificates that decrypt can be
                    // collected even if others fail.
                    this.identities = new Collection<X509Certificate2>();

                    lock (this.Archive)
                    {
                        // Matches any non-directory entry whose name begins with the prefix,
                        // ignoring case, including entries in nested folders.
                        var entries = this.Archive.EntryNames
                            .Where(entryName => entryName.StartsWith("developer/identities", StringComparison.OrdinalIgnoreCase) && !this.Archive.IsDirectory(entryName));

                        // Holds only the last CryptographicException, which is rethrown only if no
                        // certificate loaded at all.
                        Exception exception = null;

                        foreach (var entry in entries)
                        {
                            try
                            {
                                X509Certificate2 cert = null;

                                using (var entryStream = this.GetEntryStream(entry))
                                {
                                    using (var entryStreamCopy = new MemoryStream())
                                    {
                                        // Copy the entry to memory and load the certificate from the buffer.
                                        entryStream.CopyTo(entryStreamCopy);
                                        // Exportable lets AddCertificate's counterpart logic and
                                        // callers re-export the private key later; the package
                                        // password is used as the PKCS#12 password.
                                        cert = new X509Certificate2(entryStreamCopy.ToArray(), this.Password, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);
                                    }
                                }

                                // Records which archive entry holds this thumbprint so
                                // DeleteCertificate can remove the file later.
                                this.identityFileNames.Add(cert.Thumbprint, entry);
                                this.identities.Add(cert);
                            }
                            catch (System.Security.Cryptography.CryptographicException cryptoException)
                            {
                                exception = cryptoException;
                            }
                        }

                        // Partial success is accepted silently: with three entries of which one
                        // decrypts, the collection holds one certificate and no exception escapes.
                        if (this.identities.Count == 0 && exception != null)
                        {
                            // Resetting to null and setting the flag means this call throws, but
                            // later reads return null without retrying until Password is set to a
                            // new value.
                            this.identities = null;
                            this.identitiesInaccessible = true;
                            throw exception;
                        }
                    }
                }

                return this.identities;
            }
        }

        public IEnumerable<CertificateSummary> IdentitySummaries
        {
            get
            {
                this.EnsureNotDisposed();
                // Projection is deferred, so summaries are built on each enumeration; if
                // Identities returns null, Select throws ArgumentNullException.
                return this.Identities
                    .Select(i => CertificateSummary.FromX509Certificate(i));
            }
        }

        public IEnumerable<IProvisioningProfile> AllProvisioningProfiles
        {
            get
            {
                this.EnsureNotDisposed();

                // Loaded once; later changes come only through AddProvisioningProfile and
                // DeleteProvisioningProfile, which update this collection directly.
                if (this.provisioningProfiles == null)
                {
                    lock (this.Archive)
                    {
                        this.provisioningProfiles = new Collection<IProvisioningProfile>();

                        var entries = this.Archive.EntryNames
                            .Where(entryName => entryName != null && entryName.StartsWith("developer/profiles", StringComparison.OrdinalIgnoreCase) && !this.Archive.IsDirectory(entryName));
                        foreach (var entry in entries)
                        {
                            using (var entryStream = this.GetEntryStream(entry))
                            {
                                // Each entry is parsed as a signed profile and only its inner
                                // Profile is cached, keyed by its Uuid for deletion.
                                SignedProvisioningProfile profile = new SignedProvisioningProfile(entryStream);
                                this.provisioningProfileFileNames.Add(profile.Profile.Uuid, entry);
                                this.provisioningProfiles.Add(profile.Profile);
                            }
                        }
                    }
                }

                return this.provisioningProfiles;
            }
        }

        /// <summary>
        /// The identity to which the app will be signed by default.
        /// </summary>
        public X509Certificate2 DefaultProductionIdentity
        {
            get
            {
                this.EnsureNotDisposed();

                // Guards the case where identities could not be decrypted with the current
                // password.
                if (this.Identities == null)
                {
                    return null;
                }

                // Keeps distribution certificates by subject text and picks the one expiring last;
                // of two matches, the one with the later NotAfter is returned, or null when none
                // match.
                return this.Identities
                    .Where(identity => identity.SubjectName.Name.Contains("CN=iPhone Distribution:"))
                    .OrderByDescending(i => i.NotAfter)
                    .ToArray().FirstOrDefault();
            }
        }

        /// <summary>
        /// The identity to which the app will be signed by default.
        /// </summary>
        public X509Certificate2 DefaultDevelopmentIdentity
        {
            get
            {
                this.EnsureNotDisposed();
                if (this.Identities == null)
                {
                    return null;
                }

                // Accepts either development subject prefix and, as above, returns the match with
                // the latest expiry or null.
                return this.Identities
                    .Where(identity => identity.SubjectName.Name.Contains("CN=iPhone Developer:") || identity.SubjectName.Name.Contains("CN=Apple Development:"))
                    .OrderByDescending(i => i.NotAfter)
                    .ToArray().FirstOrDefault();
            }
        }

        /// <summary>
        /// The identity to which the app will be signed by default.
        /// </summary>
        public X509Certificate2 DevelopmentOrProductionIdentity
        {
            get
            {
                this.EnsureNotDisposed();

                // Prefers a development identity and falls back to a distribution one; both
                // lookups run the Identities filter afresh.
                if (this.DefaultDevelopmentIdentity == null)
                {
                    return this.DefaultProductionIdentity;
                }
                else
                {
                    return this.DefaultDevelopmentIdentity;
                }
            }
        }
        #endregion
        #region Internal properties


        #region Lazy loading of .ipa properties
        /// <summary>
        /// Gets the files in the developer/accounts.plist file.
        /// </summary>
        /// <value>
        /// The container data.
        /// </value>
        internal AccountsPropertyList Accounts
        {
            get
            {
                this.EnsureNotDisposed();

                // Reads developer/accounts.plist on first access and caches the parsed result for
                // later calls.
                if (this.accounts == null)
                {
                    lock (this.Archive)
                    {
                        using (var accountsStream = this.GetEntryStream("developer/accounts.plist"))
                        {
                            this.accounts = new AccountsPropertyList(accountsStream);
                        }
                    }
                }

                return this.accounts;
            }
        }
        #endregion
        #endregion
        #region Methods
        /// <summary>
        /// Gets the identity (a certificate the provisioning profile is signed with) whose thumbprint matches
        /// the specified thumprint.
        /// </summary>
        /// <param name="thumbprint">
        /// The thumbprint to search for.
        /// </param>
        public X509Certificate2 GetIdentityByThumbprint(string thumbprint)
        {
            this.EnsureNotDisposed();

            if (thumbprint == null)
            {
                throw new ArgumentNullException("thumbprint");
            }

            // Null means the identities could not be decrypted, so no lookup is possible.
            if (this.Identities == null)
            {
                return null;
            }

            // Compares thumbprints with exact, case-sensitive equality and throws if two loaded
            // certificates share the thumbprint.
            return this.Identities
                .SingleOrDefault(s => s.Thumbprint == thumbprint);
        }

        public X509Certificate2 GetIdentity(string serialNumber = null)
        {
            this.EnsureNotDisposed();
            if (this.Identities == null)
            {
                return null;
            }

            // With no serial number the default identity is chosen; otherwise an exact,
            // case-sensitive serial match is required, and SingleOrDefault throws if two
            // identities share it.
            if (serialNumber == null)
            {
                return this.DevelopmentOrProductionIdentity;
            }
            else
            {
                return this.Identities
                    .Where(identity => identity.SerialNumber == serialNumber)
                    .SingleOrDefault();
            }
        }

        /// <summary>
        /// Passes a null UDID, which disables the device filter.
        /// </summary>
        public IEnumerable<IProvisioningProfile> GetProvisioningProfiles(X509Certificate2 certificate)
        {
            return this.GetProvisioningProfiles(certificate, null);
        }

        public IEnumerable<IProvisioningProfile> GetProvisioningProfiles(X509Certificate2 certificate, string udid)
        {
            this.EnsureNotDisposed();
            // The profile list is loaded when this is called, but the filter is deferred and sees
            // later additions or deletions when enumerated.
            return this.AllProvisioningProfiles
                .Where(profile =>
                {
                    // A null certificate matches nothing, so the result is empty.
                    var matchesCertificate = certificate != null && profile.DeveloperCertificates.Any(c => c.Thumbprint == certificate.Thumbprint);
                    // A null UDID accepts every profile; otherwise the device list must contain
                    // the UDID, ignoring case.
                    var matchesUdid = udid == null || profile.ProvisionedDevices.Any(s => string.Equals(s, udid, StringComparison.OrdinalIgnoreCase));
                    return matchesCertificate && matchesUdid;
                });
        }

        public IProvisioningProfile GetProvisioningProfile(Guid provisioningProfileId)
        {
            this.EnsureNotDisposed();

            return this.AllProvisioningProfiles
                .FirstOrDefault(p => p.Uuid == provisioningProfileId);
        }

        public IProvisioningProfile AddProvisioningProfile(Stream stream)
        {
            this.EnsureNotDisposed();

            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Parsing happens before the lock, reading the stream forward; the stream must
            // therefore be seekable for the rewind below.
            SignedProvisioningProfile profile = new SignedProvisioningProfile(stream);
            ProvisioningProfile profilePlist = profile.Profile;

            lock (this.Archive)
            {
                // Check for duplicates
                if (this.AllProvisioningProfiles.Any(p => p.Uuid == profilePlist.Uuid))
                {
                    // A duplicate UUID leaves the package unchanged and returns a summary of the
                    // profile that was passed in.
                    return profilePlist.ToSummary();
                }

                var fileName = profilePlist.GenerateFileName(true);

                // Copy the profile to the package
                stream.Position = 0;
                var entryName = "developer/profiles/" + fileName;
                this.CreateEntry(entryName, stream);
                this.provisioningProfileFileNames.Add(profilePlist.Uuid, entryName);
                this.provisioningProfiles.Add(profilePlist);
            }

            // ToSummary is implemented by the profile type itself; the caller gets a summary, not
            // the cached profile object.
            return profilePlist.ToSummary();
        }

        public CertificateSummary AddCertificate(X509Certificate2 certificate)
        {
            this.EnsureNotDisposed();

            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            // The summary supplies the file name used for the new archive entry.
            var certificateSummary = CertificateSummary.FromX509Certificate(certificate);

            // Make sure the identities are loaded
            this.Identities.ToArray();

            lock (this.Archive)
            {
                // Don't add duplicate certificates
                if (this.identityFileNames.ContainsKey(certificate.Thumbprint))
                {
                    return certificateSummary;
                }

                byte[] contents;

                if (!certificate.HasPrivateKey)
                {
                    // To add the certificate to a .p12 file, it must have a private key.
                    // If we don't have access to the private key (e.g. in case of public
                    // certificates), we create a fake one.

                    var bcCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
                    var certEntry = new Org.BouncyCastle.Pkcs.X509CertificateEntry(bcCert);

                    // Builds a PKCS#12 store holding only the certificate under the alias
                    // certificate, protected with the package password.
                    var store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
                    store.SetCertificateEntry("certificate", certEntry);

                    using (var ms = new MemoryStream())
                    {
                        store.Save(ms, this.Password.ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());
                        contents = ms.ToArray();
                    }
                }
                else
                {
                    // With a private key the certificate is exported as PFX under the package
                    // password, so Identities can decrypt it on the next load.
                    contents = certificate.Export(X509ContentType.Pfx, this.Password);
                }

                using (Stream stream = new MemoryStream(contents))
                {
                    // The entry goes under the prefix Identities scans, so a reopened package
                    // finds it.
                    var entryName = "developer/identities/" + certificateSummary.GenerateFileName(true) + ".p12";
                    this.CreateEntry(entryName, stream);

                    // Re-reading the stored bytes makes the cached identity match exactly what was
                    // written to the archive.
                    var identity = new X509Certificate2(contents, this.Password, X509KeyStorageFlags.Exportable);
                    this.identities.Add(identity);
                    this.identityFileNames.Add(certificate.Thumbprint, entryName);
                }
            }

            // A fresh summary is built from the input certificate rather than returning
            // certificateSummary.
            return CertificateSummary.FromX509Certificate(certificate);
        }

        public void DeleteCertificate(X509Certificate2 certificate)
        {
            this.EnsureNotDisposed();

            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            this.DeleteCertificate(certificate.Thumbprint);
        }

        public void DeleteCertificate(CertificateSummary certificate)
        {
            this.EnsureNotDisposed();

            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            this.DeleteCertificate(certificate.Thumbprint);
        }

        /// <summary>
        /// Removes both the archive entry and the cached certificate; an unknown thumbprint does
        /// nothing.
        /// </summary>
        public void DeleteCertificate(string thumbprint)
        {
            this.EnsureNotDisposed();

            // Load the certificates
            var identities = this.Identities.ToArray();

            lock (this.Archive)
            {
                X509Certificate2 certificate;

                // Delete the certificate file from disk if necessary
                if (this.identityFileNames.ContainsKey(thumbprint))
                {
                    var fileName = this.identityFileNames[thumbprint];
                    this.Archive.DeleteEntry(fileName);
                    this.identityFileNames.Remove(thumbprint);
                }

                // Delete the .net certificate object
                certificate = this.identities.SingleOrDefault(i => string.Equals(i.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase));
                if (certificate != null)
                {
                    this.identities.Remove(certificate);
                }
            }
        }

        public void DeleteProvisioningProfile(IProvisioningProfile profile)
        {
            this.EnsureNotDisposed();

            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            this.DeleteProvisioningProfile(profile.Uuid);
        }

        /// <summary>
        /// Removes both the archive entry and the cached profile; an unknown UUID does nothing.
        /// </summary>
        public void DeleteProvisioningProfile(Guid uuid)
        {
            this.EnsureNotDisposed();

            // Load the provisioning profiles and the file name dictionary
            _ = this.AllProvisioningProfiles;

            lock (this.Archive)
            {
                IProvisioningProfile provisioningProfile;

                // Delete the provisioning profile file from disk if necessary
                if (this.provisioningProfileFileNames.ContainsKey(uuid))
                {
                    var fileName = this.provisioningProfileFileNames[uuid];
                    this.Archive.DeleteEntry(fileName);
                    this.provisioningProfileFileNames.Remove(uuid);
                }

                // Delete the provisioning profile object
                provisioningProfile = this.AllProvisioningProfiles.SingleOrDefault(p => p.Uuid == uuid);
                if (provisioningProfile != null)
                {
                    this.provisioningProfiles.Remove(provisioningProfile);
                }
            }
        }

        public DeveloperProfilePackageSummary ToSummary()
        {
            this.EnsureNotDisposed();
            // Both arrays are materialised now, so the summary does not change when the package
            // changes afterwards.
            return new DeveloperProfilePackageSummary()
            {
                IdentitySummaries = this.IdentitySummaries.ToArray(),
                AllProvisioningProfiles = this.AllProvisioningProfiles.Select(p => ((ProvisioningProfile)p).ToSummary()).ToArray()
            };
        }
        #endregion

        #region Disposable
        /// <summary>
        /// Disposes every cached certificate after the base package, so certificates handed out
        /// through Identities become unusable.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Dispose all certificates
            if (this.identities != null)
            {
                // Removing from the front until the collection is empty avoids changing the
                // collection while iterating over it; identities is left empty, not null.
                while (this.identities.Count > 0)
                {
                    var x509 = this.identities[0];
                    this.identities.RemoveAt(0);
                    x509.Dispose();
                }
            }
        }
        #endregion

        #region IDeveloperProfilePackage Members

        /// <summary>
        /// Forwards to the base package's ReadOnly value.
        /// </summary>
        bool IDeveloperProfilePackage.ReadOnly
        {
            get { return this.ReadOnly; }
        }

        /// <summary>
        /// Explicit interface members forward to the base package's entry operations, which bypass
        /// the cached collections and file-name maps.
        /// </summary>
        void IDeveloperProfilePackage.DeleteEntry(string name)
        {
            this.DeleteEntry(name);
        }

        void IDeveloperProfilePackage.CreateEntry(string name, Stream stream)
        {
            this.CreateEntry(name, stream);
        }

        #endregion
        #region Private fields
        /// <summary>
        /// Parsed accounts property list, read lazily by Accounts.
        /// </summary>
        private AccountsPropertyList accounts;
        private Collection<X509Certificate2> identities;
        /// <summary>
        /// Thumbprint to archive entry name; the comparer ignores case so lookups match however the
        /// thumbprint's letters are cased.
        /// </summary>
        private Dictionary<string, string> identityFileNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set when no identity could be decrypted with the current password; cleared when Password
        /// changes.
        /// </summary>
        private bool identitiesInaccessible;
        private string password;
        private Collection<IProvisioningProfile> provisioningProfiles;
        /// <summary>
        /// Profile UUID to archive entry name, filled on load and on add, emptied by delete.
        /// </summary>
        private Dictionary<Guid, string> provisioningProfileFileNames = new Dictionary<Guid, string>();
        #endregion
    }
}
