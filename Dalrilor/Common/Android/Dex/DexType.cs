using System;
using System.Linq;

namespace Dalrilor.Common.Android.Dex
{
    public static class DexType
    {
        public static string GetTypeDescriptor(string className)
        {
            if (className == null)
            {
                throw new ArgumentNullException(nameof(className));
            }

            string[] packages = className.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            string name = string.Join("/", packages);

            return string.Format("L{0};", name);
        }


        public static string GetClassName(string typeDescriptor)
        {
            if (typeDescriptor == null)
            {
                throw new ArgumentNullException(nameof(typeDescriptor));
            }

            string[] packages = typeDescriptor.Substring(1, typeDescriptor.Length - 2).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(".", packages);
        }

        /// <summary>
        /// Gets the type which corresponds to a particular type descriptor.
        /// </summary>
        /// <param name="typeDescriptor">
        /// A type descriptor.
        /// </param>
        /// <returns>
        /// A <see cref="Type"/> which corresponds to the type descriptor, or null to
        /// indicate that the descriptor does not correspond to a .NET type.
        /// </returns>
        public static Type GetType(string typeDescriptor)
        {
            switch (typeDescriptor)
            {
                case "V":
                    return typeof(void);

                case "Z":
                    return typeof(bool);

                case "B":
                    return typeof(byte);

                case "C":
                    return typeof(char);

                case "S":
                    return typeof(short);

                case "I":
                    return typeof(int);

                case "J":
                    return typeof(long);

                case "F":
                    return typeof(float);

                case "D":
                    return typeof(double);

                default:
                    return null;
            }
        }
    }
}
