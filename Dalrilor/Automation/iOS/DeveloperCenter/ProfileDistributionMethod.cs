/*
 * Distribution methods with their serialized strings; Unknown comes first, so it is the default
 * value, and it has no EnumMember value.
 */
using System.Runtime.Serialization;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal enum ProfileDistributionMethod
    {
        Unknown,
        [EnumMember(Value = "store")]
        AppStore,
        [EnumMember(Value = "adhoc")]
        AdHoc,
        [EnumMember(Value = "limited")]
        Limited,
        [EnumMember(Value = "inhouse")]
        Inhouse
    }
}
