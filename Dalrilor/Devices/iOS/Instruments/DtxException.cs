using Claunia.PropertyList;
using System;
using System.Collections.Generic;
using Dalrilor.iOS.Instruments.Archives;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Represents an error which was returned by the device.
    /// </summary>
    internal class DtxException : NSError
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DtxException"/> class.
        /// </summary>
        /// <param name="dictionary">
        /// The dictionary which contains the error information.
        /// </param>
        public DtxException(Dictionary<string, object> dictionary)
            : base(dictionary)
        {
            // At least one of the two keys is needed, because Reason and ToString read them. Other
            // dictionaries are rejected at construction.
            if (!this.UserInfo.ContainsKey("DTXExceptionKey") &&
                !this.UserInfo.ContainsKey("NSLocalizedDescription"))
            {
                throw new ArgumentOutOfRangeException("The NS Error information does not contain the required DTXExceptionKey or NSUserInfo key");
            }
        }

        /// <summary>
        /// Gets or sets the description of the error.
        /// </summary>
        public override string Reason
        {
            get
            {
                // The exception info comes in two forms, a plain reason string or a dictionary
                // holding the "NS.reason" and "NS.name" entries.
                if (DtxExceptionInfo is string)
                {
                    return DtxExceptionInfo as string;
                }
                else if (DtxExceptionInfo is Dictionary<string, object>)
                {
                    return (string)((Dictionary<string, object>)DtxExceptionInfo)["NS.reason"];
                }

                // This also throws when only NSLocalizedDescription is present, since
                // DtxExceptionInfo is then null. ToString avoids this by checking first.
                throw new ArgumentOutOfRangeException("DtxExceptionInfo");
            }

            set
            {
                // The error is read-only because both values come from UserInfo.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets or sets the name of the error that occurred.
        /// </summary>
        public override string Name
        {
            get
            {
                if (DtxExceptionInfo is string)
                {
                    // The string form carries no name, so null is returned rather than an
                    // exception.
                    return null;
                }
                else if (DtxExceptionInfo is Dictionary<string, object>)
                {
                    return (string)((Dictionary<string, object>)DtxExceptionInfo)["NS.name"];
                }

                throw new ArgumentOutOfRangeException("DtxExceptionInfo");
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        protected object DtxExceptionInfo
        {
            get
            {
                if (!UserInfo.ContainsKey("DTXExceptionKey"))
                {
                    return null;
                }

                return UserInfo["DTXExceptionKey"];
            }
        }

        /// <summary>
        /// Returns an escaped description of the message received from the server.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> containing an escaped description of the message
        /// received from the server.
        /// </returns>
        public override string ToString()
        {
            // The DTX information takes priority over the localized description when both are
            // present.
            if (DtxExceptionInfo != null)
            {
                return Reason;
            }
            else if (this.UserInfo != null)
            {
                return this.LocalizedDescription;
            }

            return base.ToString();
        }
    }
}
