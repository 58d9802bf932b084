using System.Collections.ObjectModel;

namespace Dalrilor.Devices.iOS.Mdm
{
    /// <summary>
    /// A reply of the MDM service of a device: its status and, on failure, the chain of errors.
    /// </summary>
    internal class MdmResponse
    {
        /// <summary>
        /// Gets or sets the status of the reply; <c>Acknowledged</c> on success.
        /// </summary>
        public string Status
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the errors that caused a failure, outermost first.
        /// </summary>
        public Collection<ErrorChain> ErrorChain
        {
            get;
            set;
        }
    }
}
