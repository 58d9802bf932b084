/*
 * Adds a CloudConfiguration object to the fields inherited from MdmResponse.
 */
namespace Dalrilor.Devices.iOS.Mdm
{
    internal class CloudConfigurationResponse : MdmResponse
    {
        public CloudConfiguration CloudConfiguration
        {
            get;
            set;
        }
    }
}
