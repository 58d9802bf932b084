namespace Dalrilor.Devices.iOS.Mdm
{
    /// <summary>
    /// A payload in the <see cref="ConfigurationProfile.PayloadContent"/> of a configuration profile.
    /// </summary>
    public interface IConfigurationPayload
    {
        /// <summary>
        /// Gets or sets the type of the payload.
        /// </summary>
        string PayloadType { get; set; }

        /// <summary>
        /// Gets or sets the version of the payload.
        /// </summary>
        int PayloadVersion { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the payload.
        /// </summary>
        string PayloadIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the UUID of the payload.
        /// </summary>
        string PayloadUUID { get; set; }
    }
}
