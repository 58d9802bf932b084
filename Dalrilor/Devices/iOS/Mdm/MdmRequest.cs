using Dalrilor.Devices.iOS.Webkit;

namespace Dalrilor.Devices.iOS.Mdm
{
    /// <summary>
    /// A request sent to the MDM service of a device. The request type is written as the first key.
    /// </summary>
    internal abstract class MdmRequest
    {
        /// <summary>
        /// Gets or sets the type of the request, such as <c>EraseDevice</c>.
        /// </summary>
        [MapperProperty(1)]
        public string RequestType
        {
            get;
            set;
        }
    }
}
