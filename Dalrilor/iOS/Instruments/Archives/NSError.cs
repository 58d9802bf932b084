using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Represents an NSError object.
    /// </summary>
    public class NSError : Dictionary<string, object>, IClassInformation, IDirectSerialization, ISecureCoding, ICustomSorting, IPreserializeValues
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NSError"/> class.
        /// </summary>
        public NSError()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NSError"/> class.
        /// </summary>
        /// <param name="dictionary">The dictionary to create the error based from.</param>
        public NSError(Dictionary<string, object> dictionary)
            : base(dictionary)
        {
        }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public int Code
        {
            get
            {
                // Throws KeyNotFoundException if no code was set, and InvalidCastException if
                // NSCode holds something other than a boxed int.
                return (int)this["NSCode"];
            }

            set
            {
                this["NSCode"] = value;
            }
        }

        /// <summary>
        /// Gets an optional set of key-value pairs that can be used to identify and diagnose errors.
        /// </summary>
        public Dictionary<string, object>? UserInfo
        {
            get
            {
                if (this.ContainsKey("NSUserInfo"))
                {
                    // NSUserInfo has to be a Dictionary<string, object>; any other stored type
                    // throws on this cast.
                    return (Dictionary<string, object>)this["NSUserInfo"];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the error domain for this error.
        /// </summary>
        public string Domain
        {
            get
            {
                return (string)this["NSDomain"];
            }

            set
            {
                this["NSDomain"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the localized description in this error.
        /// </summary>
        public string? LocalizedDescription
        {
            get
            {
                // Each of these getters returns null when user info is missing, the key is
                // missing, or the value is not a string.
                if (this.UserInfo != null && this.UserInfo.ContainsKey("NSLocalizedDescription"))
                {
                    return this.UserInfo?["NSLocalizedDescription"] as string;
                }
                else
                {
                    return null;
                }
            }

            set
            {
                // The setters create the user info dictionary on first use, so writing a
                // description, name or reason never throws on a new error.
                if (!this.ContainsKey("NSUserInfo"))
                {
                    this["NSUserInfo"] = new Dictionary<string, object>();
                }

                this.UserInfo["NSLocalizedDescription"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name in this error.
        /// </summary>
        public virtual string? Name
        {
            get
            {
                if (this.UserInfo != null && this.UserInfo.ContainsKey("Name"))
                {
                    return this.UserInfo?["Name"] as string;
                }
                else
                {
                    return null;
                }
            }

            set
            {
                if (!this.ContainsKey("NSUserInfo"))
                {
                    this["NSUserInfo"] = new Dictionary<string, object>();
                }

                this.UserInfo["Name"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the reason in this error.
        /// </summary>
        public virtual string? Reason
        {
            get
            {
                if (this.UserInfo != null && this.UserInfo.ContainsKey("Reason"))
                {
                    return this.UserInfo?["Reason"] as string;
                }
                else
                {
                    return null;
                }
            }

            set
            {
                if (!this.ContainsKey("NSUserInfo"))
                {
                    this["NSUserInfo"] = new Dictionary<string, object>();
                }

                this.UserInfo["Reason"] = value;
            }
        }

        /// <inheritdoc/>
        public IEnumerable<string> ClassNames => new string[]
        {
            "NSError",
            "NSObject",
        };

        /// <inheritdoc/>
        IEnumerable<string> IPreserializeValues.Values => new string[]
        {
            "NSDomain",
            "NSUserInfo",
        };

        /// <inheritdoc/>
        public override string ToString()
        {
            // An empty description counts as none, so the message is left without the trailing
            // colon.
            if (!string.IsNullOrEmpty(this.LocalizedDescription))
            {
                return $"Error {this.Code} ({this.Domain}): {this.LocalizedDescription}";
            }
            else
            {
                return $"Error {this.Code} ({this.Domain})";
            }
        }
    }
}
