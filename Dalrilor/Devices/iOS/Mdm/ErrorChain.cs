/*
 * Holds one error entry, made of a numeric code, its domain, a localized description and a US
 * English description; unset members read 0 or null.
 */
namespace Dalrilor.Devices.iOS.Mdm
{
    internal class ErrorChain
    {
        public int ErrorCode
        {
            get;
            set;
        }

        public string ErrorDomain
        {
            get;
            set;
        }

        public string LocalizedDescription
        {
            get;
            set;
        }

        public string USEnglishDescription
        {
            get;
            set;
        }
    }
}
