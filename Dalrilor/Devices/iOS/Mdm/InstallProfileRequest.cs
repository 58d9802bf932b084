/*
 * Builds an MDM request whose RequestType is fixed to InstallProfile; Payload carries the profile
 * as raw bytes and is tagged MapperProperty(2).
 */
using Dalrilor.Devices.iOS.Webkit;

namespace Dalrilor.Devices.iOS.Mdm
{
    internal class InstallProfileRequest : MdmRequest
    {
        public InstallProfileRequest()
        {
            this.RequestType = "InstallProfile";
        }

        [MapperProperty(2)]
        public byte[] Payload
        {
            get;
            set;
        }
    }
}
