namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// The reason why a certificate or provisioning profile cannot be used to sign an app for a
    /// device.
    /// </summary>
    public enum RejectedReason
    {
        /// <summary>
        /// The item can be used.
        /// </summary>
        None,

        /// <summary>
        /// The certificate or provisioning profile has expired, or is not yet valid.
        /// </summary>
        Expired,

        /// <summary>
        /// The certificate has been revoked.
        /// </summary>
        Revoked,

        /// <summary>
        /// The developer profile holds no private key for the certificate.
        /// </summary>
        NoPrivateKey,

        /// <summary>
        /// The provisioning profile does not list the target device.
        /// </summary>
        DeviceNotProvisioned,

        /// <summary>
        /// The application identifier of the provisioning profile does not match the app.
        /// </summary>
        AppIdMismatch,

        /// <summary>
        /// The app needs the get-task-allow entitlement, which the provisioning profile does not grant.
        /// </summary>
        GetTaskAllowMissing,

        /// <summary>
        /// The provisioning profile lists no usable certificate, or the certificate is in no usable
        /// provisioning profile.
        /// </summary>
        NoMatchingItem,
    }
}
