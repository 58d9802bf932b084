/*
 * Four data protection levels, each paired through EnumMember with its serialized string, Disabled
 * included.
 */
using System.Runtime.Serialization;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal enum DataProtectionStatus
    {
        [EnumMember(Value = "complete")]
        Complete,

        [EnumMember(Value = "unlessopen")]
        UnlessOpen,

        [EnumMember(Value = "untilfirstauth")]
        UntilFirstAuth,

        [EnumMember(Value = "")]
        Disabled,
    }
}
