/*
 * Status values where None is zero and each later member is one higher in declared order, so
 * reordering members shifts their values.
 */
namespace Dalrilor.iOS.Instruments.Managed.InstallationProxy
{
    public enum ResponseStatus
    {
        None = 0,

        BrowsingApplications,

        Complete,

        RemovingApplication,

        GeneratingApplicationMap,

        CreatingStagingDirectory,

        ExtractingPackage,

        InspectingPackage,

        TakingInstallLock,

        PreflightingApplication,

        InstallingEmbeddedProfile,

        VerifyingApplication,

        CreatingContainer,

        InstallingApplication,

        PostflightingApplication,

        /// <summary>
        /// Highest value, fifteen.
        /// </summary>
        SandboxingApplication,
    }
}
