using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Org.BouncyCastle.Cms;
using Dalrilor.Common.AppPackages;
using Dalrilor.Common.Crypto;
using Dalrilor.Common.IO;
using Dalrilor.Common.Zip;
using Dalrilor.Primitives;

namespace Dalrilor.Common.Android
{
    public class ApkPackage : Package, IAppPackage
    {
        private AndroidManifest manifest;
        private SignatureFile signatureFile;
        private ResourcePackageGroup resources;

        public ApkPackage(Stream stream, bool readOnly)
            : this(stream, readOnly, false)
        {
        }

        public ApkPackage(Stream stream)
            : this(stream, true)
        {
        }

        public ApkPackage(Stream stream, bool readOnly, bool skipValidation)
            : base(stream, readOnly, false)
        {
            // IsValid constructs with skipValidation true so that a non-APK archive returns false
            // from ContainsRequiredFiles instead of throwing here.
            if (!skipValidation)
            {
                this.EnsureValid();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this APK package contains all
        /// mandatory files.
        /// </summary>
        public bool ContainsRequiredFiles
        {
            get
            {
                this.EnsureNotDisposed();
                // Both lookups are case-sensitive, so entries named with other casing do not
                // satisfy the check.
                return this.Archive.EntryNames.Contains("AndroidManifest.xml") &&
                    this.Archive.EntryNames.Contains("classes.dex");
            }
        }

        public AndroidManifest Manifest
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();
                // The manifest is parsed once under a lock and cached. The ManifestData setter
                // clears the cache so the next read parses the new bytes.
                lock (this)
                {
                    if (this.manifest == null)
                    {
                        using (Stream stream = this.GetEntryStream("AndroidManifest.xml", EntryOpenOptions.EnsureSeekable))
                        {
                            this.manifest = new AndroidManifest(stream);
                        }
                    }
                }

                return this.manifest;
            }
        }
       
        /// <summary>
        /// Gets the content of the AndroidManifest.xml file,
        /// as an XDocument.
        /// </summary>
        public XDocument ManifestXml
        {
            get
            {
                // Returns null when the manifest is absent instead of throwing, and the name check
                // ignores case.
                if (!this.Archive.EntryNames.Contains("AndroidManifest.xml", StringComparer.OrdinalIgnoreCase))
                {
                    return null;
                }

                using (Stream inputStream = this.GetEntryStream("AndroidManifest.xml", EntryOpenOptions.EnsureSeekable))
                {
                    var axr = new AndroidXml.AndroidXmlReader(inputStream);
                    // The reader is positioned on the root element before loading, so that
                    // XDocument.Load starts from the document content.
                    axr.MoveToContent();

                    return XDocument.Load(axr);
                }
            }
        }

        public virtual SignatureFile SignatureFile
        {
            get
            {
                this.EnsureNotDisposed();
                lock (this)
                {
                    if (this.signatureFile == null && this.GetSignatureNames().Length > 0)
                    {
                        // Only the first signature name is used when several signatures exist. The
                        // parsed file is cached and is not reloaded after signature entries
                        // change.
                        string filename = string.Format("META-INF/{0}.SF", this.GetSignatureNames()[0]);

                        using (Stream stream = this.GetEntryStream(filename, EntryOpenOptions.EnsureSeekable))
                        {
                            this.signatureFile = new SignatureFile(stream);
                        }
                    }
                }

                return this.signatureFile;
            }
        }

        public ResourcePackageGroup Resources
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();
                lock (this)
                {
                    if (this.resources == null)
                    {
                        // Resources are parsed once and cached. Nothing here clears the cache when
                        // entries change.
                        using (Stream stream = this.GetEntryStream("resources.arsc", EntryOpenOptions.EnsureSeekable))
                        {
                            var reader = new AndroidResources(stream);
                            this.resources = reader.ReadResources();
                        }
                    }
                }

                return this.resources;
            }
        }

        /// <summary>
        /// Gets the CPU types that this package is compiled for.
        /// </summary>
        public CpuType CpuType
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                // Get all entries that start with "lib/" and are longer than "lib/" itself (to accomodate lib/<cpu-id>/).
                var abiNames = this.GetEntries()
                    .Select((entryName) => new { name = entryName, lcName = entryName })
                    .Where((a) => a.name.StartsWith("lib/", StringComparison.OrdinalIgnoreCase))
                    .Select((a) => a.name)
                    .ToArray()
                    .Where((name) => name.Length > "lib/".Length)
                    .Select((name) => new { name = name, parts = name.Substring("lib/".Length).Split('/') })
                    .Where((a) => a.parts.Length > 1)
                    .Select((a) => new { a.name, abiName = a.parts[0] })
                    .Select(a => a.abiName)
                    .ToArray();

                CpuType targetAbis = CpuType.None;

                // A package with no native libraries runs on any processor, so it reports
                // Universal instead of None.
                if (abiNames.Length == 0)
                {
                    targetAbis = CpuType.Universal;
                }
                else
                {
                    foreach (var abiName in abiNames.Distinct())
                    {
                        // Each distinct ABI is parsed and widened to the processor types that can
                        // run it, and the results are OR-ed together.
                        targetAbis |= AbiParser.ExpandApplicationAbi(AbiParser.Parse(abiName));
                    }
                }

                return targetAbis;
            }
        }

        public override DeviceConfiguration SupportedConfigurations
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                return new DeviceConfiguration()
                {
                    OperatingSystem = MobileOperatingSystem.Android,
                    OperatingSystemVersion = AndroidVersions.FromApiLevel(this.Manifest.MinSdkVersion),
                    CpuType = this.CpuType,
                };
            }
        }

        /// <summary>
        /// Gets or sets the content of the AndroidManifest.xml
        /// file, in Android's native binary format.
        /// </summary>
        public byte[] ManifestData
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();
                using (Stream inputStream = this.GetEntryStream("AndroidManifest.xml", EntryOpenOptions.None))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    inputStream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }

            set
            {
                this.EnsureNotDisposed();
                this.EnsureNotReadOnly();
                using (var ms = new MemoryStream(value))
                {
                    // This replaces the binary manifest entry. Any existing signature then no
                    // longer matches the package until it is signed again.
                    this.CreateEntry("AndroidManifest.xml", ms);
                }

                // Reset the manifest field, so it will be re-created on next use.
                this.manifest = null;
            }
        }

        public byte[] JavaManifest
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();
                // A package without a Java manifest returns null, which is normal for unsigned
                // packages.
                if (!this.Archive.EntryNames.Contains("META-INF/MANIFEST.MF"))
                {
                    return null;
                }

                using (Stream inputStream = this.GetEntryStream("META-INF/MANIFEST.MF", EntryOpenOptions.None))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    inputStream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Gets the content of application 'classes.dex' DEX file.
        /// The caller is responsible for closing this stream when finished.
        /// </summary>
        /// <returns>Input stream object with the content of 'classes.dex' file.</returns>
        public Stream DexClasses
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();
                // The stream is returned open and the caller must dispose it.
                return this.GetEntryStream("classes.dex", EntryOpenOptions.EnsureSeekable);
            }
        }

        public string AppId
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();
                return this.Manifest.Package;
            }
        }

        public string DisplayName
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();
                string displayName = this.Manifest.Label;

                // The label may be a resource reference such as "@string/app_name", which is
                // resolved through resources.arsc.
                return this.GetStringResource(displayName);
            }
        }

        public string Version
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();
                // Version reports the numeric versionCode as text; the user-facing versionName is
                // exposed by VersionDisplayName.
                return this.Manifest.VersionCode.ToString();
            }
        }

        public string VersionDisplayName
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();
                return this.Manifest.VersionName;
            }
        }

        public ImageData AppIcon
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();
                // The icon is searched in order: the application icon, then the first main
                // activity that declares one, then the built-in default image.
                string path = this.Manifest.Icon;
                path = this.GetStringResource(path);
                if (path == null)
                {
                    LauncherActivity la = this.Manifest.MainActivities.Where(a => a.Icon != null).FirstOrDefault();
                    if (la != null)
                    {
                        path = la.Icon;
                        path = this.GetStringResource(path);
                    }
                }

                if (path == null)
                {
                    return DefaultIcon;
                }

                // The entry must be seekable because its full Length is read in one call below.
                using (Stream stream = this.Archive.GetEntryStream(path, EntryOpenOptions.EnsureSeekable))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    byte[] data = reader.ReadBytes((int)stream.Length);

                    string extension = string.Empty;
                    // If the extension cannot be taken from the path it stays empty, and the
                    // format is then worked out from the data and path.
                    try
                    {
                        extension = Path.GetExtension(path);
                    }
                    catch (ArgumentException)
                    { }

                    return new ImageData()
                    {
                        OriginalFileName = path,
                        Data = data,
                        Format = ImageData.GetImageFormat(extension, data, path)
                    };
                }
            }
        }

        /// <summary>
        /// A fresh copy is read from the embedded resource on every call, so callers may modify the
        /// returned data.
        /// </summary>
        private static ImageData DefaultIcon
        {
            get
            {
                using (Stream defaultData = EmbeddedResources.DefaultAndroidIcon)
                using (BinaryReader reader = new BinaryReader(defaultData))
                {
                    return new ImageData()
                    {
                        OriginalFileName = "android.png",
                        Data = reader.ReadBytes((int)defaultData.Length),
                        Format = ImageFormat.Png
                    };
                }
            }
        }

        /// <summary>
        /// Verifies that the specified stream represents an Android package file.
        /// </summary>
        /// <param name="stream">The stream to test.</param>
        public static void EnsureValid(Stream stream)
        {
            if (!IsValid(stream))
            {
                stream.ThrowFileFormatException("Android application package");
            }
        }

        public static bool IsValid(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }

            using (Stream stream = File.OpenRead(fileName))
            {
                return IsValid(stream);
            }
        }

        /// <summary>
        /// Determines whether a stream is an Android application package.
        /// </summary>
        /// <param name="stream">The stream to test.</param>
        /// <returns>
        /// <c>true</c> if the stream represents an Android application package; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValid(Stream stream)
        {
            // A null stream or a stream that is not a zip archive is reported as not an APK
            // without throwing.
            if (stream == null)
            {
                return false;
            }

            if (!ZipArchiveFactory.IsValid(stream))
            {
                return false;
            }

            using (ApkPackage apk = new ApkPackage(stream, true, true))
            {
                return apk.ContainsRequiredFiles;
            }
        }

        public static string GetPackageName(string path)
        {
            using (Stream stream = File.OpenRead(path))
            {
                return GetPackageName(stream);
            }
        }

        /// <summary>
        /// This constructor validates the package, so a stream without AndroidManifest.xml and
        /// classes.dex throws here.
        /// </summary>
        public static string GetPackageName(Stream stream)
        {
            using (ApkPackage apk = new ApkPackage(stream))
            {
                return apk.Manifest.Package;
            }
        }

        public static string GetMainActivity(string path)
        {
            using (Stream stream = File.OpenRead(path))
            {
                using (ApkPackage apk = new ApkPackage(stream))
                {
                    return apk.Manifest.MainActivity;
                }
            }
        }

        public void EnsureValid()
        {
            if (!this.ContainsRequiredFiles)
            {
                this.Stream.ThrowFileFormatException("Android application package");
            }
        }

        /// <summary>
        /// Gets the value of the resource with the specified resource token.
        /// </summary>
        /// <param name="resourceToken">The resource token to parse.</param>
        /// <returns>The value of the resource with the specified identifier.</returns>
        /// <exception cref="InvalidDataException">
        /// <para>The resource token is invalid, or the resource with the specified token
        /// does not have the specified type.</para>
        /// </exception>
        public string GetStringResource(string resourceToken)
        {
            this.EnsureNotDisposed();
            this.EnsureValid();

            // A null token returns null and any value not starting with "@" is returned unchanged.
            // Only resource references are looked up in resources.arsc.
            if (resourceToken == null || !resourceToken.StartsWith("@"))
            {
                return resourceToken;
            }

            // The resolved value is cast to string, so a reference to a non-string resource fails
            // here.
            return (string)this.Resources.GetResourceValue(resourceToken);
        }

        /// <summary>
        /// Gets the value of the resource with the specified resource token.
        /// </summary>
        /// <param name="resourceToken">The resource token to parse.</param>
        /// <returns>The value of the resource with the specified identifier.</returns>
        public object GetResource(string resourceToken)
        {
            this.EnsureNotDisposed();
            this.EnsureValid();

            if (this.Resources == null)
            {
                return resourceToken;
            }

            // An unresolvable token falls back to the token text itself rather than throwing.
            try
            {
                return this.Resources.GetResource(resourceToken).Value;
            }
            catch (InvalidDataException)
            {
                return resourceToken;
            }
        }

        /// <summary>
        /// Gets a list of signature files in the APK package.
        /// </summary>
        /// <returns>
        /// An array with the names of the signature files in the package.
        /// For example, if the array contains the name 'CERT', the signature
        /// files are 'META-INF/CERT.SF' and 'META-INF/CERT.RSA'.
        /// </returns>
        public string[] GetSignatureNames()
        {
            this.EnsureNotDisposed();
            return this.Archive.EntryNames
                .Where(name => name.StartsWith("META-INF/", StringComparison.OrdinalIgnoreCase) && name.EndsWith(".sf", StringComparison.OrdinalIgnoreCase))
                .Select(name => Path.GetFileNameWithoutExtension(name))
                .ToArray();
        }

        /// <summary>
        /// Gets a stream that can be used to read the signature file (.SF file) from the APK package.
        /// </summary>
        /// <param name="name">The name of the signature, without the file extension.</param>
        /// <returns>
        /// A readable <see cref="Stream"/> object that can be used to
        /// read the signature file.
        /// </returns>
        public Stream OpenSignatureFile(string name)
        {
            this.EnsureNotDisposed();
            this.EnsureValid();
            return this.GetEntryStream(string.Format("META-INF/{0}.SF", name), EntryOpenOptions.None);
        }

        /// <summary>
        /// Gets a stream that can be used to read the specified digital signature file (DSA, RSA or EC file) from the APK package.
        /// </summary>
        /// <param name="name">The name of the signature, without the file extension.</param>
        /// <returns>
        /// A readable <see cref="Stream"/> object that can be used to
        /// read the specified signature, or <see langword="null"/> if no
        /// such signature exists.
        /// </returns>
        public Stream OpenSignature(string name)
        {
            this.EnsureNotDisposed();
            this.EnsureValid();
            // SingleOrDefault throws when more than one non-.SF entry starts with "META-INF/" plus
            // the name and a dot. No match returns null instead of throwing.
            string entryName = this.Archive.EntryNames
                .Where(entryName => entryName.StartsWith(string.Format("META-INF/{0}.", name), StringComparison.OrdinalIgnoreCase) && !entryName.EndsWith(".sf", StringComparison.OrdinalIgnoreCase))
                .SingleOrDefault();

            if (entryName == null)
            {
                return null;
            }

            return this.GetEntryStream(entryName, EntryOpenOptions.None);
        }

        /// <summary>
        /// Gets the signing certificate for the APK. APKs can be signed multiple times, so the APK may have
        /// multiple valid signatures.
        /// </summary>
        /// <returns>
        /// A <see cref="X509Certificate2"/> for the signing certificate of the APK, or <see langword="null"/>
        /// if the APK is unsigned.
        /// </returns>
        public X509Certificate2 GetSigningCertificate()
        {
            this.EnsureNotDisposed();
            string[] signatureNames = this.GetSignatureNames();
            if (signatureNames.Length == 0)
            {
                return null;
            }

            return this.GetSigningCertificate(signatureNames[0]);
        }

        /// <summary>
        /// Gets the signing certificate from the specified signature file.
        /// APKs can be signed multiple times, so each signature file can have a different
        /// signing certificate.
        /// </summary>
        /// <param name="name">The name of the signature file. The file name should not contain the
        /// file extension. For instance, to read the signature file 'META-INF/CERT.SF', specify
        /// "CERT".</param>
        /// <returns>
        /// A <see cref="X509Certificate2"/> for the signing certificate of the APK, or <see langword="null"/>
        /// if the APK is unsigned.
        /// </returns>
        /// <exception cref="IOException">
        /// <para>There was an error reading the file.</para>
        /// </exception>
        public X509Certificate2 GetSigningCertificate(string name)
        {
            this.EnsureNotDisposed();
            this.EnsureValid();
            using (Stream stream = this.OpenSignature(name))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                if (stream != null)
                {
                    // The .RSA, .DSA or .EC entry is read as CMS signed data, so a malformed entry
                    // throws from the CMS parser.
                    List<Org.BouncyCastle.X509.X509Certificate> signingCertificates = new CmsSignedData(stream).GetSignerCertificates();
                    // Only a signature with exactly one signer certificate yields a result. Zero
                    // or several signers also return null, the same as a missing signature entry.
                    if (signingCertificates.Count != 1)
                    {
                        return null;
                    }

                    return signingCertificates.Single().ToX509Certificate2();
                }

                return null;
            }
        }

        /// <summary>
        /// Removes the signature from an APK. Call this method before creating
        /// a new signature for an existing signed APK.
        /// </summary>
        public void RemoveSignature()
        {
            this.EnsureNotDisposed();
            this.EnsureValid();
            this.EnsureNotReadOnly();

            // The names are copied to an array first so that deleting entries does not change the
            // collection while it is enumerated.
            foreach (var signatureFile in this.Archive.EntryNames.Where(entryName => IsSignatureFile(entryName)).ToArray())
            {
                this.DeleteEntry(signatureFile);
            }
        }

        public void AddSignatureEntry(string name, byte[] data)
        {
            this.EnsureNotDisposed();
            this.EnsureValid();
            this.EnsureNotReadOnly();

            // An empty name also throws ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The name is relative to META-INF. For example, "CERT.SF" creates "META-INF/CERT.SF".
            string signatureFileName = string.Format("META-INF/{0}", name);

            using (var ms = new MemoryStream(data))
            {
                this.CreateEntry(signatureFileName, ms);
            }
        }

        /// <summary>
        /// Gets a list of entries in the package.
        /// </summary>
        /// <returns>A list of entries in the package which can be added to a digital signature file.</returns>
        public IEnumerable<string> GetEntries()
        {
            this.EnsureNotDisposed();
            // Signature files are excluded so that hashes for re-signing never cover the signature
            // entries themselves.
            return this.Archive.EntryNames.Where(entryName => !IsSignatureFile(entryName));
        }

        /// <summary>
        /// Gets a dictionary containing all of the entries in the package and their SHA1 hashes.
        /// </summary>
        /// <returns>
        /// A dictionary mapping entry names to SHA1 hashes.
        /// </returns>
        public IReadOnlyDictionary<string, byte[]> GetEntriesAndHashes()
        {
            this.EnsureNotDisposed();
            Dictionary<string, byte[]> entryHashes = new Dictionary<string, byte[]>();
            IEnumerable<string> entryNames = this.GetEntries();
            // One SHA1 instance serves every entry; ComputeHash starts a fresh hash on each call.
            // Dictionary.Add would throw on a repeated entry name.
            SHA1 hashAlgorithm = SHA1.Create();

            foreach (string entryName in entryNames)
            {
                using (Stream entryStream = this.GetEntryStream(entryName, EntryOpenOptions.None))
                {
                    entryHashes.Add(entryName, hashAlgorithm.ComputeHash(entryStream));
                }
            }

            return new ReadOnlyDictionary<string, byte[]>(entryHashes);
        }

        /// <summary>
        /// META-INF/MANIFEST.MF counts as a signature file, so RemoveSignature deletes it too and
        /// GetEntries leaves it out of the list of entries to hash.
        /// </summary>
        private static bool IsSignatureFile(string path)
        {
            if (!path.StartsWith("META-INF/", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (string.Equals(path, "META-INF/MANIFEST.MF", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (path.EndsWith(".rsa", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".dsa", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".ec", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".sf", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Any META-INF entry starting with SIG- is treated as signature material regardless of
            // its extension.
            if (path.StartsWith("META-INF/SIG-", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
