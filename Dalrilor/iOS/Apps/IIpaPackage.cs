using System.Collections.Generic;
using Dalrilor.Common.AppPackages;
using Dalrilor.Common.Zip;
using Dalrilor.iOS.Mach;
using Dalrilor.Primitives;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Disposing releases the underlying archive, so streams opened from it should be closed first.
    /// </summary>
    public interface IIpaPackage : IAppPackage, IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the <see cref="IIpaPackage"/> was opened for reading or writing.
        /// </summary>
        bool ReadOnly { get; }

        /// <summary>
        /// Gets a value like <c>TestApp.app</c>.
        /// </summary>
        string AppFolder { get; }

        /// <summary>
        /// Gets the architecture of the code contained in this app.
        /// </summary>
        Dalrilor.Primitives.CpuType CpuType { get; }

        CodeResources CodeResources { get; }

        CoreFoundationPropertyList CoreFoundationProperties { get; set; }

        IProvisioningProfile EmbeddedProvisioningProfile { get; }

        DeveloperPropertyList DeveloperProperties { get; }

        /// <summary>
        /// These three are shorthands for OpenFile with the matching SpecialFile value.
        /// </summary>
        Stream OpenCodeResources(EntryOpenOptions options);
        Stream OpenExecutable(EntryOpenOptions options);
        Stream OpenInfo(EntryOpenOptions options);

        /// <summary>
        /// Writing is only expected when ReadOnly is false.
        /// </summary>
        void WriteFile(SpecialFile file, Stream fileStream);

        void WriteFile(string fileName, Stream fileStream);

        IEnumerable<String> GetFileNames();

        Stream OpenFile(SpecialFile file, EntryOpenOptions options);

        Stream OpenFile(string fileName, EntryOpenOptions options);

        /// <summary>
        /// Archive entries can be symbolic links, and this returns the path a link entry points to.
        /// </summary>
        string GetSymlinkTarget(string filename);

        /// <summary>
        /// Maps a SpecialFile to its path inside the archive, which depends on AppFolder.
        /// </summary>
        string GetFileName(SpecialFile specialFile);

        IEnumerable<IFrameworkBundle> GetFrameworkBundles();

        IEnumerable<IPluginBundle> GetPluginBundles();
    }
}
