/*
 * Forwards two path lookups from iMobileDevice.Utilities unchanged, so callers need only this
 * namespace.
 */
namespace Dalrilor.Devices.iOS
{
    public static class MobileDeviceDotNet
    {
        public static string GetMobileDeviceDotNetDirectory()
        {
            return iMobileDevice.Utilities.GetMobileDeviceDotNetDirectory();
        }

        public static string GetProxyPath()
        {
            return iMobileDevice.Utilities.GetProxyPath();
        }
    }
}
