/*
 * Converts a native plist handle to its XML text through the given plist API, throwing only when
 * the API itself is null.
 */
using iMobileDevice;
using iMobileDevice.Plist;
using System;

namespace Dalrilor.Devices.iOS
{
    public static class PlistApiExtensions
    {
        public static string GetXmlString(this IPlistApi api, PlistHandle plist)
        {
            if (api == null)
            {
                throw new ArgumentNullException(nameof(api));
            }

            // plist_to_xml fills in len, which is then discarded; only the string is returned.
            uint len = 0;
            api.plist_to_xml(plist, out string result, ref len);
            return result;
        }
    }
}
