/*
 * Holds an NSURL as a dictionary of NS.base and NS.relative entries and converts it to and from a
 * Uri. When built from a Uri, it also reserves a $class slot, stores no base and keeps the
 * absolute URI text as the relative part. When built from an unarchived dictionary, it copies only
 * the two URL entries that are present. Value rebuilds a Uri by resolving Relative against Base's
 * own Value, recursively, or by parsing Relative alone when there is no base.
 */
using System;
using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Archives
{
    public class NSUrl : Dictionary<string, object>, IClassInformation, IDirectSerialization, ICustomSorting, IPreserializeValues
    {
        const string BaseKey = "NS.base";
        const string RelativeKey = "NS.relative";

        public NSUrl(Uri uri)
        {
            // All three keys start as null; the Value setter below then fills base and relative.
            this.Add(NSUrl.BaseKey, null);
            this.Add(@"$class", null);
            this.Add(NSUrl.RelativeKey, null);

            this.Value = uri;
        }

        public NSUrl(Dictionary<string, object> inner)
        {
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            // Missing keys stay absent here; Base and Relative then return null.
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
                if (this.ContainsKey(BaseKey) && this[BaseKey] != null)
                {
                    // Returns a new wrapper on each read; the stored value must be a
                    // Dictionary<string, object>, which an NSUrl assigned through the setter is.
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
                if (this.ContainsKey(RelativeKey))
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

                return new Uri(this.Relative);
            }
            set
            {
                this.Base = null;
                this.Relative = value?.AbsoluteUri;
            }
        }

        public IEnumerable<string> ClassNames
        {
            get
            {
                // Most specific class first, then NSObject.
                return ["NSURL", "NSObject"];
            }
        }

        IEnumerable<string> IPreserializeValues.Values
        {
            get
            {
                return [NSUrl.RelativeKey];
            }
        }
    }
}
