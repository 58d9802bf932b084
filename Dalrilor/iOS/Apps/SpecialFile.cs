/*
 * Selects fixed bundle files for IIpaPackage's OpenFile, WriteFile and GetFileName overloads
 * instead of paths.
 */
namespace Dalrilor.iOS.Apps
{
    public enum SpecialFile
    {
        CodeResources = 0,
        Info = 1,
        Executable = 2,
        ExecutableInfo = 3,
        ResourceRules = 4,
        iTunesMetadata = 5,
        ProvisioningProfile = 6
    }
}
