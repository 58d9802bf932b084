/*
 * Represents an archived UUID as a dictionary holding the Guid's sixteen bytes, in ToByteArray
 * order, under one key; Value converts between those bytes and a Guid.
 */
using Dalrilor.Devices.iOS.Instruments;
using System;
using System.Collections.Generic;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    internal class NSUuid : Dictionary<string, object>, IClassInformation, IDirectSerialization, ICustomSorting
    {
        private const string Key = "NS.uuidbytes";

        public NSUuid(Dictionary<string, object> inner)
        {
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            // The indexer throws KeyNotFoundException if the inner dictionary lacks the bytes key;
            // no class entry is added here.
            this.Add(NSUuid.Key, inner[NSUuid.Key]);
        }

        public NSUuid(Guid value)
        {
            this.Add(NSUuid.Key, null);

            this.Add("$class", null);

            this.Value = value;
        }

        public IEnumerable<string> ClassNames => new string[] { "NSUUID", "NSObject" };

        public Guid Value
        {
            get
            {
                if (this.ContainsKey(NSUuid.Key))
                {
                    return new Guid((byte[])this[NSUuid.Key]);
                }

                // Without the key the result is Guid.Empty; a stored array that is not sixteen
                // bytes long makes new Guid throw ArgumentException.
                return Guid.Empty;
            }

            set
            {
                byte[] bytes = value.ToByteArray();

                this[NSUuid.Key] = bytes;
            }
        }
    }
}
