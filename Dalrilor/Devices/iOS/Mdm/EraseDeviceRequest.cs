/*
 * Builds an MDM request whose RequestType the constructor fixes to EraseDevice.
 */
using Dalrilor.Devices.iOS.Webkit;

namespace Dalrilor.Devices.iOS.Mdm
{
    internal class EraseDeviceRequest : MdmRequest
    {
        public EraseDeviceRequest()
        {
            this.RequestType = "EraseDevice";
        }

        /// <summary>
        /// PreserveDataPlan reads false unless a caller sets it.
        /// </summary>
        [MapperProperty(2)]
        public bool PreserveDataPlan
        {
            get;
            set;
        }
    }
}
