/*
 * Holds an NSUUID as a dictionary with its raw bytes under NS.uuidbytes and converts between that
 * dictionary and a Guid. The Guid constructor also reserves a $class slot. The dictionary
 * constructor copies only the byte entry and throws KeyNotFoundException when that entry is
 * missing.
 */
using System;
using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Archives
{
    class NSUuid : Dictionary<string, object>, IClassInformation, IDirectSerialization, ICustomSorting
    {
        const string Key = "NS.uuidbytes";

        public NSUuid(Dictionary<string, object> inner)
        {
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            this.Add(NSUuid.Key, inner[NSUuid.Key]);
        }

        public NSUuid(Guid value)
        {
            this.Add(NSUuid.Key, null);
            this.Add(@"$class", null);

            this.Value = value;
        }

        public IEnumerable<string> ClassNames
        {
            get
            {
                return new string[] { "NSUUID", "NSObject" };
            }
        }

        public Guid Value
        {
            get
            {
                if (this.ContainsKey(NSUuid.Key))
                {
                    // The stored bytes must be a 16-byte array or the Guid constructor throws;
                    // ToByteArray uses the same layout, so setting and then reading a Guid gives
                    // it back unchanged.
                    return new Guid((byte[])this[NSUuid.Key]);
                }

                // Guid.Empty is returned when the key is absent.
                return Guid.Empty;
            }
            set
            {
                var bytes = value.ToByteArray();

                this[NSUuid.Key] = bytes;
            }
        }
    }
}
