/*
 * Holds one fixed identifier string per certificate type as constants. They fit the string
 * certificateType parameters of IDeveloperCenterClient and are used exactly as written.
 */
namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Defines the certificate type identifiers used by the iOS Provisioning Portal.
    /// </summary>
    internal static class CertificateType
    {
        public const string Development = "5QPB9NHCEI";
        public const string PushNotificatonSandbox = "BKLRAVXMGM";
        public const string AppStoreAndAdhoc = "R58UK2EWSO";
        public const string PushNotificationProduction = "3BQKVH9I2X";
        public const string PassType = "Y3B2F3TYSI";
        public const string WebsitePush = "3T2ZP62QW8";
        public const string WatchKit = "FGQUP4785Z";
        public const string Voip = "E5D663CMZW";
        public const string ApplePay = "4APLUP237T";
    }
}
