/*
 * Four commands numbered zero to three in order; Browse is the default.
 */
namespace Dalrilor.iOS.Instruments.Managed.InstallationProxy
{
    public enum InstallationProxyCommand
    {
        Browse,
        Lookup,
        Uninstall,
        Install
    }
}
