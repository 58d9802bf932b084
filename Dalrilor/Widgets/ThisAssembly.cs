using System;
using System.Reflection;

// The file version Program.Version reads from the assembly that holds Dalrilor.Primitives.IDevice.
[assembly: AssemblyFileVersion(ThisAssembly.AssemblyFileVersion)]

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.231.31994")]
internal static partial class ThisAssembly
{
    /// <summary>
    /// The version assigned to this project by Nerdbank.GitVersioning.
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.0.37+6fd3a3f3f8";

    /// <summary>
    /// The file version assigned to this project by Nerdbank.GitVersioning.
    /// </summary>
    internal const string AssemblyFileVersion = "2.0.37.54127";

    /// <summary>
    /// The build configuration for this project.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The product name specified for this project.
    /// </summary>
    internal const string AssemblyName = "Dalrilor.Widgets";

    /// <summary>
    /// The default namespace specified for this project.
    /// </summary>
    internal const string RootNamespace = "Dalrilor.Widgets";

    /// <summary>
    /// The assembly version for this project, without prerelease identifier or build metadata.
    /// </summary>
    internal const string AssemblyVersion = "2.0.0.0";

    /// <summary>
    /// The SHA-1 hash of the git commit (HEAD) from which this build was built.
    /// </summary>
    internal const string GitCommitId = "6fd3a3f3f87c048368145d4b58b4f085ee00883c";

    /// <summary>
    /// The date of the last commit to the git repo where this code was built.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(637693184050000000, DateTimeKind.Utc);

    /// <summary>
    /// A value indicating whether this build was produced from a non-public release.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// A value indicating whether this build is public or not.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// The title assigned in the assembly.
    /// </summary>
    internal const string AssemblyTitle = "Dalrilor.Widgets";
}
