using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System;

/// <summary>
/// Provides information about this assembly, obtained at build time.
/// </summary>
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.231.31994")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The informational version of this assembly, which includes a git commit ID.
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.0.37+6fd3a3f3f8";

    /// <summary>
    /// The version to use for the files on disk.
    /// </summary>
    internal const string AssemblyFileVersion = "2.0.37.54127";

    /// <summary>
    /// The version of this assembly.
    /// </summary>
    internal const string AssemblyVersion = "2.0.0.0";

    /// <summary>
    /// A unique identifier for the current commit.
    /// This is typically a git commit ID, but may be something else for other source control systems.
    /// </summary>
    internal const string GitCommitId = "6fd3a3f3f87c048368145d4b58b4f085ee00883c";

    /// <summary>
    /// The date of the commit identified by <see cref="GitCommitId"/>.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(637693184050000000, DateTimeKind.Utc);

    /// <summary>
    /// Indicates whether this version was built to be a stable, official release
    /// for the current stream, as opposed to a beta or other unofficial build.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// Indicates whether this version was built to be a prerelease.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <inheritdoc cref="AssemblyConfigurationAttribute" />
    internal const string AssemblyConfiguration = "Release";

    /// <inheritdoc cref="AssemblyTitleAttribute" />
    internal const string AssemblyTitle = "Dalrilor.Multimedia";

    /// <inheritdoc cref="AssemblyTitleAttribute" />
    internal const string RootNamespace = "Dalrilor.Multimedia";

    /// <inheritdoc cref="AssemblyTitleAttribute" />
    internal const string AssemblyName = "Dalrilor.Multimedia";
}
