/*
 * Reads attachment fields from a dictionary, which the constructor requires to be non-null; every
 * property reads its key on access and throws if the key is missing.
 */
using System;
using System.Collections.Generic;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class XCTAttachment
    {
        private readonly Dictionary<string, object> data;

        public XCTAttachment(Dictionary<string, object> data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
        }

        /// <summary>
        /// The stored value must be a boxed int, which is unboxed and then cast to the enum.
        /// </summary>
        public XCTAttachmentLifetime Lifetime => (XCTAttachmentLifetime)(int)this.data["lifetime"];

        public string UniformTypeIdentifier => (string)this.data["uniformTypeIdentifier"];

        public string FileNameOverride => (string)this.data["fileNameOverride"];

        public byte[] Payload => (byte[])this.data["payload"];

        public DateTimeOffset Timestamp
        {
            get
            {
                double timestamp = (double)this.data["timestamp"];
                DateTimeOffset referenceDate = new DateTimeOffset(2001, 1, 1, 0, 0, 0, TimeSpan.Zero);
                // The timestamp counts seconds after the reference instant at UTC offset zero; for
                // example, 86400 gives one day later.
                return referenceDate.Add(TimeSpan.FromSeconds(timestamp));
            }
        }

        public string Name => (string)this.data["name"];

        public Dictionary<string, object> UserInfo => (Dictionary<string, object>)this.data["userInfo"];
    }
}
