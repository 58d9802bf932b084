using System;

[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.231.31994")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The assembly configuration.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>
    /// The assembly file version.
    /// </summary>
    internal const string AssemblyFileVersion = "2.0.37.54127";
    /// <summary>
    /// The assembly informational version.
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.0.37+6fd3a3f3f8";
    /// <summary>
    /// The assembly name.
    /// </summary>
    internal const string AssemblyName = "Dalrilor.Devices";
    /// <summary>
    /// The assembly title.
    /// </summary>
    internal const string AssemblyTitle = "Dalrilor.Devices";
    /// <summary>
    /// The assembly version.
    /// </summary>
    internal const string AssemblyVersion = "2.0.0.0";
    /// <summary>
    /// The UTC date the assembly was compiled or otherwise produced.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(637693184050000000L, DateTimeKind.Utc);
    /// <summary>
    /// The git commit hash that produced this compilation.
    /// </summary>
    internal const string GitCommitId = "6fd3a3f3f87c048368145d4b58b4f085ee00883c";
    /// <summary>
    /// A value indicating whether this is a pre-release build.
    /// </summary>
    internal const bool IsPrerelease = false;
    /// <summary>
    /// A value indicating whether this build was produced by building a commit in a public branch.
    /// </summary>
    internal const bool IsPublicRelease = true;
    /// <summary>
    /// The value of the project's RootNamespace property, if defined.
    /// </summary>
    internal const string RootNamespace = "Dalrilor.Devices";
}
