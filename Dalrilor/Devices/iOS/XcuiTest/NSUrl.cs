/*
 * Represents an archived URL as a dictionary with a base entry, a relative string and a class
 * placeholder, and rebuilds a Uri from them on demand. Value resolves the relative part against
 * the base, which is itself read as a nested NSUrl, so bases chain recursively. Setting Value
 * drops any base and stores the full absolute URI text as the relative part.
 */
using Dalrilor.Devices.iOS.Instruments;
using System;
using System.Collections.Generic;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    internal class NSUrl : Dictionary<string, object>, IClassInformation, IDirectSerialization, ICustomSorting, IPreserializeValues
    {
        private const string BaseKey = "NS.base";
        private const string RelativeKey = "NS.relative";

        public NSUrl(Uri uri)
        {
            // Keys are added in the order base, class, relative, each null, before the Value
            // setter fills the relative entry.
            Add(BaseKey, null);

            Add("$class", null);

            Add(RelativeKey, null);
            Value = uri;
        }

        /// <summary>
        /// Only the base and relative entries are copied; any other keys, the class entry included,
        /// are left out.
        /// </summary>
        public NSUrl(Dictionary<string, object> inner)
        {
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            if (inner.ContainsKey(BaseKey))
            {
                this[BaseKey] = inner[BaseKey];
            }

            if (inner.ContainsKey(RelativeKey))
            {
                this[RelativeKey] = inner[RelativeKey];
            }
        }

        public NSUrl Base
        {
            get
            {
                if (ContainsKey(BaseKey) && this[BaseKey] != null)
                {
                    // A new NSUrl is built on each read; the cast throws InvalidCastException if
                    // the stored base is not a string-keyed dictionary.
                    return new NSUrl((Dictionary<string, object>)this[BaseKey]);
                }

                return null;
            }

            set
            {
                this[BaseKey] = value;
            }
        }

        public string Relative
        {
            get
            {
                if (ContainsKey(RelativeKey))
                {
                    return (string)this[RelativeKey];
                }

                return null;
            }

            set
            {
                this[RelativeKey] = value;
            }
        }

        public Uri Value 
        {
            get
            {
                if (this.Base != null)
                {
                    return new Uri(this.Base.Value, this.Relative);
                }

                // With no base, new Uri throws when the relative string is null or not an absolute
                // URI.
                return new Uri(this.Relative);
            }

            set
            {
                this.Base = null;
                this.Relative = value?.AbsoluteUri;
            }
        }

        public IEnumerable<string> ClassNames => new string[] { "NSURL", "NSObject" };

        IEnumerable<string> IPreserializeValues.Values => new string[] { RelativeKey };
    }
}
