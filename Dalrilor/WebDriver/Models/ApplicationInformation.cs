namespace Dalrilor.WebDriver.Models
{
    using System;

    /// <summary>
    /// Contains information about the build, such as the fileversion, version and
    /// build time of the build.
    /// </summary>
    public static class ApplicationInformation
    {
        /// <summary>
        /// Gets the version of the currently executing assembly.
        /// </summary>
        public static Version ExecutingAssemblyVersion => new Version(2, 0, 0, 0);

        /// <summary>
        /// Gets the file version of the currently executing assembly.
        /// </summary>
        public static string ExecutingAssemblyFileVersion => "2.0.37+6fd3a3f3f8";

        /// <summary>
        /// Gets the build time of the current assembly.
        /// </summary>
        public static DateTime CompileDate => ThisAssembly.GitCommitDate.ToLocalTime();
    }
}
