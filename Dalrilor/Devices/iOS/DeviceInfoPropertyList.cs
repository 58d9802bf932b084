/*
 * Wraps a device-information property list parsed from XML and exposes its top-level entries as a
 * plain dictionary.
 */
namespace Dalrilor.Devices.iOS
{
    using Dalrilor.iOS.Apps;
    using System.Collections.Generic;
    using System.Linq;

    public class DeviceInfoPropertyList : PropertyList
    {
        public DeviceInfoPropertyList(string xml)
            : base(xml)
        {
        }

        /// <summary>
        /// Rebuilt on every read, converting each root entry through GetValue.
        /// </summary>
        public Dictionary<string, object> DeviceInformation =>
            this.Dictionary.GetDictionary().ToDictionary(kv => kv.Key, kv => kv.Value.GetValue());
    }
}
