using System.Collections.ObjectModel;

namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// The reply to a <c>ListDevices</c> request.
    /// </summary>
    public class DeviceListMessage : Message
    {
        /// <summary>
        /// Gets or sets the attached devices.
        /// </summary>
        public Collection<AttachedMessage> DeviceList { get; set; }
    }
}
