/*
 * Three application types numbered zero to two; Any is the default.
 */
namespace Dalrilor.iOS.Instruments.Managed.InstallationProxy
{
    public enum InstalledApplicationType
    {
        Any,
        User,
        System,
    }
}
