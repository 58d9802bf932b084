namespace Dalrilor.Devices.iOS.Managed.LockdownMessages
{
    /// <summary>
    /// A reply of lockdownd.
    /// </summary>
    public class LockdownResponse
    {
        /// <summary>
        /// Gets or sets the name of the request this replies to.
        /// </summary>
        public string Request { get; set; }

        /// <summary>
        /// Gets or sets the service type, in the reply to <c>QueryType</c>.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the result of the request.
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Gets or sets the error, if the request failed.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Gets or sets the domain of a value request.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the key of a value request.
        /// </summary>
        public string Key { get; set; }
    }
}
