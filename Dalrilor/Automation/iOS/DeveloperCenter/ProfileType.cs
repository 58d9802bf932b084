/*
 * Two profile kinds, each serialized as its EnumMember display string, such as "iOS Distribution".
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal enum ProfileType
    {
        [EnumMember(Value = "iOS Distribution")]
        Distribution,
        [EnumMember(Value = "iOS Development")]
        Development
    }
}
