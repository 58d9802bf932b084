using Dalrilor.Common;
using Dalrilor.Common.AppPackages;
using Dalrilor.Common.IO;
using Dalrilor.Common.Zip;
using Dalrilor.Primitives;
using Dalrilor.iOS.Mach;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// A ZIP archive which represents an iOS application.
    /// </summary>
    internal class IpaPackage : Package, IIpaPackage
    {
        /// <summary>
        /// The cached value of the <see cref="CoreFoundationProperties"/> property.
        /// </summary>
        private CoreFoundationPropertyList coreFoundationProperties;

        /// <summary>
        /// The cached value of the <see cref="DeveloperProperties"/> property.
        /// </summary>
        private DeveloperPropertyList developerProperties;

        /// <summary>
        /// The cached value of the <see cref="LaunchServicesProperties"/> property.
        /// </summary>
        private LaunchServicesPropertyList launchServicesProperties;

        /// <summary>
        /// The cached value of the <see cref="IOSProperties"/> property.
        /// </summary>
        private iOSPropertyList iosProperties;

        /// <summary>
        /// The cached value of the <see cref="ProvisioningProfile"/> property.
        /// </summary>
        private SignedProvisioningProfile provisioningProfile;

        /// <summary>
        /// The cached value of the <see cref="CodeResources"/> property.
        /// </summary>
        private CodeResources codeResources;

        /// <summary>
        /// Null until CpuType is first read; after that it caches the combined flags for the life
        /// of the object.
        /// </summary>
        private Primitives.CpuType? cpuType;

        /// <summary>
        /// Initializes a new instance of the <see cref="IpaPackage"/> class. The
        /// <see cref="IpaPackage"/> is opened in read-only mode.
        /// </summary>
        /// <param name="stream">
        /// A stream which contains a valid iOS application package.
        /// </param>
        public IpaPackage(Stream stream)
            : this(stream, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IpaPackage"/> class.
        /// </summary>
        /// <param name="stream">
        /// A stream which contains a valid iOS application package.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the <see cref="IpaPackage"/> should be opened in read-only
        /// mode.
        /// </param>
        /// <exception cref="FileFormatException">
        /// <paramref name="stream"/> does not contain a valid iOS package.
        /// </exception>
        public IpaPackage(Stream stream, bool readOnly)
            : this(stream, readOnly, false, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IpaPackage"/> class.
        /// </summary>
        /// <param name="stream">
        /// A stream which contains a valid iOS application package.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the <see cref="IpaPackage"/> should be opened in read-only
        /// mode.
        /// </param>
        /// <param name="skipValidation">
        /// A value indicating whether validation should be skipped.
        /// </param>
        /// <param name="ownsStream">
        /// A value indicating whether this object gets its own copy of the stream.
        /// </param>
        internal IpaPackage(Stream stream, bool readOnly, bool skipValidation, bool ownsStream)
            : base(stream, readOnly, ownsStream)
        {
            // AppFolder must be resolved before validation, because ContainsRequiredFiles and
            // every entry lookup depend on it.
            this.AppFolder = this.GetAppFolder();

            // Only IsValid passes true here, so a probe can report false instead of throwing.
            if (!skipValidation)
            {
                // Throws FileFormatException when Info.plist or the executable is missing.
                this.EnsureValid();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IpaPackage"/> class.
        /// </summary>
        /// <param name="archive">
        /// A <see cref="IZipArchive"/> which represents an iOS application package.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the <see cref="IpaPackage"/> should be opened in read-only
        /// mode. This value is required but ignored internally.
        /// </param>
        internal IpaPackage(IZipArchive archive, bool readOnly)
            : base(archive, readOnly)
        {
            // The readOnly argument is only forwarded to the base class; this constructor always
            // validates.
            this.AppFolder = this.GetAppFolder();
            // Unlike the stream constructor, this one has no way to skip validation.
            this.EnsureValid();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IpaPackage"/> class for a bundle whose
        /// folder in <paramref name="archive"/> is already known.
        /// </summary>
        /// <param name="archive">
        /// The archive that holds the bundle.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the bundle is read-only.
        /// </param>
        /// <param name="appFolder">
        /// The folder of the bundle in the archive, ending with <c>/</c>.
        /// </param>
        protected IpaPackage(IZipArchive archive, bool readOnly, string appFolder)
            : base(archive, readOnly)
        {
            this.AppFolder = appFolder;
            this.EnsureValid();
        }

        /// <summary>
        /// Gets the application ID.
        /// </summary>
        public string AppId
        {
            get
            {
                // Every public reader checks disposal first and then validity, so a package that
                // is invalid or closed fails early.
                this.EnsureNotDisposed();
                this.EnsureValid();

                return this.CoreFoundationProperties.BundleIdentifier;
            }
        }

        /// <summary>
        /// Gets the version number.
        /// </summary>
        public string Version
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                return this.CoreFoundationProperties.BundleVersion;
            }
        }

        /// <summary>
        /// Gets the user-visible version number.
        /// </summary>
        public string VersionDisplayName
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                return this.CoreFoundationProperties.BundleShortVersionString;
            }
        }

        /// <summary>
        /// Gets the display title (for instance, 'Pulse News').
        /// </summary>
        public string DisplayName
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                // Falls back to the bundle name when no display name is set; the fallback reads
                // the cached field, which was filled by the property call just before it.
                return this.CoreFoundationProperties.BundleDisplayName ?? this.coreFoundationProperties.BundleName;
            }
        }

        /// <summary>
        /// Gets a list of all CPU architectures for which the application contains code.
        /// </summary>
        public Primitives.CpuType CpuType
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                // The executable is parsed only once; later calls return the cached flags.
                if (this.cpuType == null)
                {
                    // Flags are OR-ed together across every slice of a fat binary. For example, an
                    // armv7 slice plus an arm64 slice gives ARM32v7 | ARM64.
                    Primitives.CpuType supportedCpus = 0;

                    using (Stream executable = this.OpenExecutable(EntryOpenOptions.Read))
                    {
                        // ApplyOnMachs visits each Mach-O image, whether the binary is thin or
                        // fat; the lambda keeps only the architecture record.
                        IEnumerable<ICpuArchitecture> architectures
                            = MachFatObject.ApplyOnMachs<ICpuArchitecture>(executable, (arch, mo) => arch);

                        foreach (ICpuArchitecture cpu in architectures)
                        {
                            switch (cpu.CpuType)
                            {
                                // An Any or Simulator slice marks the app as supporting every CPU
                                // type.
                                case Mach.CpuType.Any:
                                case Mach.CpuType.Simulator:
                                    supportedCpus |= Primitives.CpuType.All;
                                    break;

                                case Mach.CpuType.I386:
                                    // Only the generic x86 subtype is counted; any other i386
                                    // subtype adds nothing.
                                    if (cpu.CpuSubType == CpuSubType.X86_ALL)
                                    {
                                        supportedCpus |= Primitives.CpuType.x86_32;
                                    }

                                    break;

                                case Mach.CpuType.ARM:
                                    ArmCpuSubType arm32CpuType = (ArmCpuSubType)cpu.CpuSubType;
                                    switch (arm32CpuType)
                                    {
                                        // V5TEJ and the generic ARM subtype both map to the lowest
                                        // ARM32 flag.
                                        case ArmCpuSubType.V5TEJ:
                                        case ArmCpuSubType.All:
                                            supportedCpus |= Primitives.CpuType.ARM32v5TEJ;
                                            break;

                                        // Every ARMv7 variant collapses into one ARM32v7 flag.
                                        case ArmCpuSubType.V7:
                                        case ArmCpuSubType.V7S:
                                        case ArmCpuSubType.V7K:
                                        case ArmCpuSubType.V7M:
                                        case ArmCpuSubType.V7EM:
                                        case ArmCpuSubType.V7F:
                                            supportedCpus |= Primitives.CpuType.ARM32v7;
                                            break;
                                        // These subtypes add no flag; continue skips straight to
                                        // the next architecture.
                                        case ArmCpuSubType.XSCALE:
                                            continue;

                                        case ArmCpuSubType.V8:
                                            continue;

                                        case ArmCpuSubType.V6M:
                                            continue;
                                    }

                                    break;

                                case Mach.CpuType.ARM64:
                                    Arm64CpuSubType arm64CpuType = (Arm64CpuSubType)cpu.CpuSubType;
                                    // Only the generic and V8 arm64 subtypes count, so other arm64
                                    // subtypes are left out of the result.
                                    if (arm64CpuType == Arm64CpuSubType.ARM64_ALL || arm64CpuType == Arm64CpuSubType.ARM64_V8)
                                    {
                                        supportedCpus |= Primitives.CpuType.ARM64;
                                    }

                                    break;
                                case Mach.CpuType.X86_64:

                                    // Only the generic x86_64 subtype is counted.
                                    if (cpu.CpuSubType == CpuSubType.X86_ALL)
                                    {
                                        supportedCpus |= Primitives.CpuType.x86_64;
                                    }

                                    break;
                            }
                        }
                    }

                    // If no slice matched, this caches 0, so the executable is not parsed again.
                    this.cpuType = supportedCpus;
                }

                return (Primitives.CpuType)this.cpuType;
            }
        }

        /// <summary>
        /// Gets the root bundle inside the ZIP archive.
        /// </summary>
        public string AppFolder { get; protected set; }

        /// <summary>
        /// Gets the properties in the Info.plist file inside the application bundle.
        /// </summary>
        public CoreFoundationPropertyList CoreFoundationProperties
        {
            get
            {
                this.EnsureNotDisposed();

                // Loaded lazily from Info.plist, with the package's read-only mode passed on.
                if (this.coreFoundationProperties == null)
                {
                    using (Stream stream = this.GetPListStream(EntryOpenOptions.Read))
                    {
                        // GetPListStream returns null when Info.plist is missing, which is
                        // reported as a format error.
                        if (stream == null)
                        {
                            this.Stream.ThrowFileFormatException("iOS application package");
                        }

                        this.coreFoundationProperties = new CoreFoundationPropertyList(stream, this.ReadOnly);
                    }
                }

                return this.coreFoundationProperties;
            }

            // Writes straight to Info.plist without refreshing the cached lists, so property
            // objects read earlier keep their old values.
            set
            {
                this.EnsureNotDisposed();
                this.EnsureNotReadOnly();

                using (Stream stream = this.GetPListStream(EntryOpenOptions.ReadWrite))
                {
                    // Truncates first, so a shorter plist leaves no old bytes after the new end.
                    stream.SetLength(0);
                    value.Save(stream);
                }
            }
        }

        /// <summary>
        /// Gets the developer properties in the Info.plist file.
        /// </summary>
        public DeveloperPropertyList DeveloperProperties
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                // This parses Info.plist a second time, separately from the other property caches,
                // so each view holds its own copy.
                if (this.developerProperties == null)
                {
                    using (Stream stream = this.GetPListStream(EntryOpenOptions.Read))
                    {
                        this.developerProperties = new DeveloperPropertyList(stream);
                    }
                }

                return this.developerProperties;
            }
        }

        /// <summary>
        /// Gets the values in the LaunchServices section of the Info.plist file.
        /// </summary>
        public LaunchServicesPropertyList LaunchServicesProperties
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                if (this.launchServicesProperties == null)
                {
                    using (Stream stream = this.GetPListStream(EntryOpenOptions.Read))
                    {
                        this.launchServicesProperties = new LaunchServicesPropertyList(stream);
                    }
                }

                return this.launchServicesProperties;
            }
        }

        /// <summary>
        /// Gets the properties in the Info.plist file specific to the base iOS UIKit framework.
        /// </summary>
        public iOSPropertyList IOSProperties
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                if (this.iosProperties == null)
                {
                    using (Stream stream = this.GetPListStream(EntryOpenOptions.Read))
                    {
                        this.iosProperties = new iOSPropertyList(stream);
                    }
                }

                return this.iosProperties;
            }
        }

        /// <summary>
        /// Gets the code signature manifest file, or <c>null</c> if the application is not signed.
        /// </summary>
        public CodeResources CodeResources
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                // A missing file leaves the field null, so an unsigned package re-checks the
                // archive on every call.
                if (this.codeResources == null)
                {
                    using (Stream stream = this.OpenFile(SpecialFile.CodeResources, EntryOpenOptions.Read))
                    {
                        if (stream != null)
                        {
                            this.codeResources = new CodeResources(stream);
                        }
                    }
                }

                return this.codeResources;
            }
        }

        /// <summary>
        /// Gets the embedded provisioning file.
        /// </summary>
        public SignedProvisioningProfile ProvisioningProfile
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                // Like CodeResources, a missing profile stays null and is looked up again on each
                // access.
                if (this.provisioningProfile == null)
                {
                    using (Stream stream = this.OpenFile(Apps.SpecialFile.ProvisioningProfile, EntryOpenOptions.Read))
                    {
                        if (stream != null)
                        {
                            this.provisioningProfile = new SignedProvisioningProfile(stream);
                        }
                    }
                }

                return this.provisioningProfile;
            }
        }

        /// <summary>
        /// Gets the embedded provisioning profile.
        /// </summary>
        public IProvisioningProfile EmbeddedProvisioningProfile
        {
            get
            {
                // Null when the package has no embedded profile.
                return this.ProvisioningProfile?.Profile;
            }
        }

        /// <summary>
        /// Gets a <see cref="ImageData"/> which contains an image which represents the application
        /// icon.
        /// </summary>
        public ImageData AppIcon
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                // Candidates come from three plist sources: CFBundleIconFiles, CFBundleIconFile,
                // and the primary icon set under CFBundleIcons.
                List<IconFormat> icons = new List<IconFormat>();

                if (this.CoreFoundationProperties.BundleIconFiles != null)
                {
                    foreach (string file in this.CoreFoundationProperties.BundleIconFiles.ToArray())
                    {
                        icons.AddRange(this.GetIconFiles(file));
                    }
                }

                if (this.CoreFoundationProperties.BundleIconFile != null)
                {
                    icons.AddRange(this.GetIconFiles(this.CoreFoundationProperties.BundleIconFile));
                }

                if (this.CoreFoundationProperties.BundleIcons != null && this.CoreFoundationProperties.BundleIcons.BundlePrimaryIcon != null)
                {
                    IEnumerable<string> primaryIconFiles = this.CoreFoundationProperties.BundleIcons.BundlePrimaryIcon.BundleIconFiles;

                    if (primaryIconFiles != null)
                    {
                        foreach (string file in primaryIconFiles)
                        {
                            icons.AddRange(this.GetIconFiles(file));
                        }
                    }
                }

                // Falls back to the built-in icon when none of the listed icons exists in the
                // archive.
                if (icons.Count == 0)
                {
                    return this.DefaultIcon;
                }
                else
                {
                    // The tallest candidate wins; OrderByDescending is stable, so ties keep the
                    // order in which they were collected.
                    IconFormat primaryIcon = icons.OrderByDescending(a => a.ActualHeight).FirstOrDefault();

                    using (Stream iconStream = this.Archive.GetEntryStream(this.AppFolder + primaryIcon.FileName, EntryOpenOptions.Read))

                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            using (BinaryReader reader = new BinaryReader(stream))
                            {
                                // Xcode-crushed PNGs are decoded back to standard PNG so they can
                                // be displayed outside iOS.
                                if (PNGDecrush.PNGDecrusher.CanDecrush(iconStream))
                                {
                                    PNGDecrush.PNGDecrusher.Decrush(iconStream, stream);
                                }
                                else
                                {
                                    // Rewinds because CanDecrush has already read from the stream.
                                    iconStream.Position = 0;
                                    iconStream.CopyTo(stream);
                                }

                                // Rewinds the buffer before reading; without this ReadBytes would
                                // return nothing.
                                stream.Position = 0;

                                // The cast to int limits icons to 2 GB, which is far beyond any
                                // real icon size.
                                byte[] iconData = reader.ReadBytes((int)stream.Length);

                                return new ImageData
                                {
                                    Data = iconData,
                                    Format = ImageData.GetImageFormat(Path.GetExtension(primaryIcon.FileName), iconData, primaryIcon.FileName),
                                    OriginalFileName = primaryIcon.FileName
                                };
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a <see cref="ImageData"/> containing the default application icon.
        /// </summary>
        private ImageData DefaultIcon
        {
            get
            {
                // A new resource stream is opened on every access, and the using block disposes
                // it.
                using (Stream stream = EmbeddedResources.DefaultiOSIcon)
                {
                    using (var reader = new BinaryReader(stream))
                    {
                        stream.Position = 0;

                        return new ImageData
                        {
                            Data = reader.ReadBytes((int)stream.Length),
                            Format = System.Drawing.Imaging.ImageFormat.Png
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="IpaPackage"/> contains all required files.
        /// </summary>
        public bool ContainsRequiredFiles
        {
            get
            {
                // AppFolder is checked first because the entry lookups return null without it.
                // Resolving the executable name reads Info.plist, so Info.plist must parse for
                // this to be true.
                return this.AppFolder != null
                    && this.GetAppEntryFullName(this.GetFileName(SpecialFile.Info)) != null
                    && this.GetAppEntryFullName(this.GetFileName(SpecialFile.Executable)) != null;
            }
        }

        /// <summary>
        /// new Version throws if MinimumOSVersion is missing or not in a dotted numeric form.
        /// </summary>
        public override DeviceConfiguration SupportedConfigurations
        {
            get
            {
                this.EnsureNotDisposed();
                this.EnsureValid();

                return new DeviceConfiguration
                {
                    OperatingSystem = MobileOperatingSystem.iOS,
                    OperatingSystemVersion = new Version(this.LaunchServicesProperties.MinimumOSVersion),
                    CpuType = this.CpuType
                };
            }
        }

        /// <summary>
        /// Determines whether the <see cref="Stream" /> contains a valid iOS application bundle.
        /// </summary>
        /// <param name="stream">The stream to examine.</param>
        public static void EnsureValid(Stream stream)
        {
            // Reports the failure through the stream's own file format exception helper.
            if (!IpaPackage.IsValid(stream))
            {
                stream.ThrowFileFormatException("iOS application package");
            }
        }

        /// <summary>
        /// Determines whether a file is a valid iOS application bundle.
        /// </summary>
        /// <param name="fileName">
        /// The path to the file of to check.
        /// </param>
        /// <returns>
        /// A value indicating whether <paramref name="fileName"/> points to a valid iOS
        /// application package.
        /// </returns>
        public static bool IsValid(string fileName)
        {
            // A missing path returns false rather than throwing.
            if (!File.Exists(fileName))
            {
                return false;
            }

            using (Stream stream = File.OpenRead(fileName))
            {
                return IpaPackage.IsValid(stream);
            }
        }

        /// <summary>
        /// Determines whether the <see cref="Stream" /> contains a valid iOS application bundle.
        /// </summary>
        /// <param name="stream">The stream to examine.</param>
        /// <returns>A value indicating whether the stream contains a valid iOS application bundle.</returns>
        public static bool IsValid(Stream stream)
        {
            // A null stream is reported as invalid, not as an argument error.
            if (stream == null)
            {
                return false;
            }

            // We read an .ipa file, which is a zip
            if (!ZipArchiveFactory.IsValid(stream))
            {
                return false;
            }

            // Since we're only doing checks, open it as read-only to avoid causing any world war situations.
            using (IpaPackage package = new IpaPackage(stream, true, true, false))
            {
                // The package does not own the caller's stream, so disposing it leaves the stream
                // open.
                return package.ContainsRequiredFiles;
            }
        }

        /// <summary>
        /// Gets all framework bundles contained in the archive.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerable{FrameworkBundle}"/> which represents the contained framework bundles.
        /// </returns>
        public IEnumerable<IFrameworkBundle> GetFrameworkBundles()
        {
            this.EnsureNotDisposed();
            this.EnsureValid();

            // Depth is counted by slashes. For AppFolder "Payload/X.app/" (depth 2), a framework
            // directory "Payload/X.app/Frameworks/A.framework/" has depth 4, which is 2 + 2.
            int rootDepth = this.AppFolder.Count(c => c == '/');
            // ToList takes a snapshot of the matching names before the bundle objects are created
            // lazily.
            return this.Archive.EntryNames.Where(entryName =>
                this.Archive.IsDirectory(entryName)
                && entryName.StartsWith(this.AppFolder + "Frameworks")
                && entryName.Count(c => c == '/') == rootDepth + 2
                && entryName.EndsWith(".framework/")).ToList().Select(d => new FrameworkBundle(this, d));
        }

        /// <summary>
        /// Gets all plugin bundles contained in the archive.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerable{PluginBundle}"/> which represents the contained plugin bundles.
        /// </returns>
        public IEnumerable<IPluginBundle> GetPluginBundles()
        {
            this.EnsureNotDisposed();
            this.EnsureValid();

            // Same depth rule as frameworks: only direct children of PlugIns/ are returned, and
            // debug symbol folders are left out.
            int rootDepth = this.AppFolder.Count(c => c == '/');
            return this.Archive.EntryNames.Where(entryName =>
                this.Archive.IsDirectory(entryName)
                && entryName.StartsWith(this.AppFolder + "PlugIns/")
                && entryName.Count(c => c == '/') == rootDepth + 2
                && !entryName.EndsWith(".dSYM/")).ToList().Select(d => new PluginBundle(this, d));
        }

        /// <summary>
        /// Throws a <see cref="FileFormatException"/> if this application package is not properly
        /// formatted.
        /// </summary>
        public void EnsureValid()
        {
            if (!this.ContainsRequiredFiles)
            {
                this.Stream.ThrowFileFormatException("iOS application package");
            }
        }

        /// <summary>
        /// Opens the executable of this iOS application package.
        /// </summary>
        /// <param name="options">
        /// A value which controls whether the entry will be opened in read-only or read-write mode,
        /// and whether the method should try to find the entry in the cache.
        /// </param>
        /// <returns>
        /// A stream which represents the executable of the application in the iOS application package.
        /// </returns>
        public Stream OpenExecutable(EntryOpenOptions options)
        {
            // Resolves the executable name from Info.plist; returns null if that entry does not
            // exist.
            return this.GetAppEntry(this.CoreFoundationProperties.BundleExecutable, options);
        }

        /// <summary>
        /// Opens the code resource file in this iOS application package.
        /// </summary>
        /// <param name="options">
        /// A value which controls whether the entry will be opened in read-only or read-write mode,
        /// and whether the method should try to find the entry in the cache.
        /// </param>
        /// <returns>
        /// A stream which represents the code resources file in the iOS application package.
        /// </returns>
        /// <remarks>
        /// This file might not exist if the application is not signed.
        /// </remarks>
        public Stream OpenCodeResources(EntryOpenOptions options)
        {
            // Returns null for unsigned applications, because the entry lookup finds nothing.
            return this.GetAppEntry("_CodeSignature/CodeResources", options);
        }

        /// <summary>
        /// Opens the information file in this iOS application package.
        /// </summary>
        /// <param name="options">
        /// A value which controls whether the entry will be opened in read-only or read-write mode,
        /// and whether the method should try to find the entry in the cache.
        /// </param>
        /// <returns>
        /// A stream which represents the info.plist file in the iOS application package.
        /// </returns>
        public Stream OpenInfo(EntryOpenOptions options)
        {
            return this.GetAppEntry("Info.plist", options);
        }

        /// <summary>
        /// Lists all files contained in the application package.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerable{String}"/> which contains the files contained in the
        /// application package.
        /// </returns>
        public IEnumerable<string> GetFileNames()
        {
            // Names are returned relative to the app folder; directory entries, which end with
            // "/", are skipped.
            return this.Archive.EntryNames.Where(entryName =>
                !entryName.EndsWith("/", StringComparison.Ordinal) && entryName.StartsWith(this.AppFolder))
                    .Select(entryName => entryName.Substring(this.AppFolder.Length));
        }

        /// <summary>
        /// Opens a well-known file in the application package.
        /// </summary>
        /// <param name="file">
        /// A value which identifies the file to open.
        /// </param>
        /// <param name="options">
        /// A value which controls whether the entry will be opened in read-only or read-write mode,
        /// and whether the method should try to find the entry in the cache.
        /// </param>
        /// <returns>
        /// A stream which represents the specified file in the application package.
        /// </returns>
        public Stream OpenFile(SpecialFile file, EntryOpenOptions options)
        {
            return this.OpenFile(this.GetFileName(file), options);
        }

        /// <summary>
        /// Opens a file in the application package.
        /// </summary>
        /// <param name="fileName">
        /// A value which identifies the file to open.
        /// </param>
        /// <param name="options">
        /// A value which controls whether the entry will be opened in read-only or read-write mode,
        /// and whether the method should try to find the entry in the cache.
        /// </param>
        /// <returns>
        /// A stream which represents the specified file in the application package.
        /// </returns>
        public Stream OpenFile(string fileName, EntryOpenOptions options)
        {
            return this.GetAppEntry(fileName, options);
        }

        /// <summary>
        /// Gets the path to the file that the symlink points to.
        /// </summary>
        /// <param name="fileName">
        /// A value which identifies the symlink to return the target for.
        /// </param>
        /// <returns>
        /// The full name of the entry to which the target refers.
        /// </returns>
        public string GetSymlinkTarget(string fileName)
        {
            // entryName is null if the file does not exist; that null is passed to the archive as
            // is.
            string entryName = this.GetAppEntryFullName(fileName);
            return this.Archive.GetSymlinkTarget(entryName);
        }

        /// <summary>
        /// Gets the name of a well-known file in the application package in the ZIP file.
        /// </summary>
        /// <param name="specialFile">
        /// A value which identifies a file in the application package.
        /// </param>
        /// <returns>
        /// A <see cref="string"/> which contains the name of the file in the ZIP file.
        /// </returns>
        public string GetFileName(SpecialFile specialFile)
        {
            switch (specialFile)
            {
                case Apps.SpecialFile.CodeResources:
                    return "_CodeSignature/CodeResources";
                case Apps.SpecialFile.Info:
                    return "Info.plist";
                case Apps.SpecialFile.Executable:
                    // Requires Info.plist to be readable, because the name comes from
                    // CFBundleExecutable.
                    return this.CoreFoundationProperties.BundleExecutable;
                case Apps.SpecialFile.ExecutableInfo:
                    // The name is the executable name followed by "-Info.plist".
                    return this.CoreFoundationProperties.BundleExecutable + "-Info.plist";
                case Apps.SpecialFile.ResourceRules:
                    return "ResourceRules.plist";
                case Apps.SpecialFile.iTunesMetadata:
                    // This is the only special file stored at the archive root;
                    // GetAppEntryFullName handles that case.
                    return "iTunesMetadata.plist";
                case Apps.SpecialFile.ProvisioningProfile:
                    return "embedded.mobileprovision";
                default:
                    // An unknown enum value throws rather than returning null.
                    throw new ArgumentOutOfRangeException(nameof(specialFile));
            }
        }

        /// <summary>
        /// Writes a well-known file to the iOS application package.
        /// </summary>
        /// <param name="file">
        /// The file to write.
        /// </param>
        /// <param name="fileStream">
        /// The data to write into the file.
        /// </param>
        public void WriteFile(SpecialFile file, Stream fileStream)
        {
            this.WriteFile(this.GetFileName(file), fileStream);
        }

        /// <summary>
        /// Writes arbitrary data to the iOS application package.
        /// </summary>
        /// <param name="filename">
        /// The name of the file to write.
        /// </param>
        /// <param name="fileStream">
        /// The data to write into the file.
        /// </param>
        public void WriteFile(string filename, Stream fileStream)
        {
            // A null stream is rejected before any entry is created.
            if (fileStream == null)
            {
                throw new ArgumentNullException(nameof(fileStream));
            }

            // Names are relative to the app folder, so the iTunes metadata file cannot be written
            // at the root through this method.
            string entryName = this.AppFolder + filename;

            this.CreateEntry(entryName, fileStream);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Reading both names requires a valid, undisposed package, so this can throw.
            return this.DisplayName + " (" + this.AppId + ")";
        }

        /// <summary>
        /// Determines the location of the bundle folder in the ZIP file. This is the location of the
        /// folder that contains the application, not the location of the application itself.
        /// </summary>
        /// <returns>
        /// The location of the bundle folder in the ZIP file.
        /// </returns>
        protected virtual string GetAppFolder()
        {
            // Matches only "Payload/Name.app/"-style directories two levels deep. SingleOrDefault
            // throws if there is more than one such bundle, and returns null if there is none.
            return this
                .Archive
                .EntryNames
                .Where(entryName =>
                    this.Archive.IsDirectory(entryName)
                    && entryName.EndsWith(".app/")
                    && entryName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length == 2)
                .OrderBy(entryName => entryName.Length)
                .SingleOrDefault();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="IpaPackage"/> and optionally
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources, <c>false</c> to release
        /// only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first; the cleared caches then make sure no parsed data
            // outlives the archive.
            base.Dispose(disposing);
            this.codeResources = null;
            this.coreFoundationProperties = null;
            this.developerProperties = null;
            this.iosProperties = null;
            this.launchServicesProperties = null;
            this.provisioningProfile = null;
        }

        private IEnumerable<IconFormat> GetIconFiles(string file)
        {
            IconFormat icon = IconFormat.Parse(file);

            // Checks the @3x, @2x and @1x variants in that order, returning only the ones that
            // exist.
            for (int multiplier = 3; multiplier >= 1; multiplier--)
            {
                IconFormat newIcon = icon.Copy();
                newIcon.Multiplier = multiplier;

                // The match is exact and case-sensitive, unlike GetAppEntryFullName, which ignores
                // case.
                if (this.Archive.EntryNames.Contains(this.AppFolder + newIcon.FileName))
                {
                    yield return newIcon;
                }
            }
        }

        /// <summary>
        /// Opens the property list stream.
        /// </summary>
        /// <param name="options">
        /// A value which controls whether the entry will be opened in read-only or read-write mode,
        /// and whether the method should try to find the entry in the cache.
        /// </param>
        /// <returns>
        /// A <see cref="Stream" /> object that can be used to read or write to the property list.
        /// </returns>
        /// <remarks>
        /// It is the responsibility of the caller to close this stream.
        /// </remarks>
        private Stream GetPListStream(EntryOpenOptions options = EntryOpenOptions.Read)
        {
            return this.GetAppEntry("Info.plist", options);
        }

        /// <summary>
        /// Opens an entry in the application package.
        /// </summary>
        /// <param name="name">
        /// The relative path of the entry to open.
        /// </param>
        /// <param name="options">
        /// A value which controls whether the entry will be opened in read-only or read-write mode,
        /// and whether the method should try to find the entry in the cache.
        /// </param>
        /// <returns>
        /// A <see cref="Stream"/> which represents the specified entry in the ZIP file.
        /// </returns>
        private Stream GetAppEntry(string name, EntryOpenOptions options)
        {
            this.EnsureNotDisposed();

            string entryName = this.GetAppEntryFullName(name);
            // A missing entry gives null rather than an exception; callers must check for it.
            if (entryName == null)
            {
                return null;
            }

            return this.GetEntryStream(entryName, options);
        }

        /// <summary>
        /// Determines the full name of an entry in the application package.
        /// </summary>
        /// <param name="name">
        /// The locale-specific name of the entry.
        /// </param>
        /// <returns>
        /// The full name of the entry in the archive.
        /// </returns>
        private string GetAppEntryFullName(string name)
        {
            // Without a resolved app folder, no entry can be found.
            if (this.AppFolder == null)
            {
                return null;
            }

            string fullName = this.AppFolder + name;

            // Special case for the metadata file, which is the only file not in the app folder
            if (string.Equals(name, this.GetFileName(Apps.SpecialFile.iTunesMetadata)))
            {
                // The metadata file sits at the archive root, not inside the bundle.
                fullName = name;
            }

            // The lookup ignores case, but the name returned is the one built here, not the casing
            // stored in the archive.
            if (!this.Archive.EntryNames.Any(e => string.Equals(e, fullName, StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }

            return fullName;
        }

        /// <summary>
        /// Explicit implementation that forwards to the base Package's ReadOnly.
        /// </summary>
        bool IIpaPackage.ReadOnly => base.ReadOnly;
    }
}
