/*
 * Turns an enum value into the text used on the wire: the Value of its EnumMemberAttribute when
 * one is set, otherwise the member name.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal static class EnumConverter
    {
        public static string GetSerializedString(this Enum value)
        {
            EnumMemberAttribute attribute = GetAttributeOfType<EnumMemberAttribute>(value);

            if (attribute != null && attribute.Value != null)
            {
                return attribute.Value;
            }

            return value.ToString();
        }

        private static T GetAttributeOfType<T>(this Enum value)
            where T : System.Attribute
        {
            // Looks up the member by the value's name. A value that matches no declared member,
            // such as an undefined number, makes First throw.
            return value.GetType().GetTypeInfo().GetMember(value.ToString()).First().GetCustomAttributes(false).OfType<T>().LastOrDefault();
        }
    }
}
