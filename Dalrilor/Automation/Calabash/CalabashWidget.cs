using Dalrilor.Primitives;
using Dalrilor.Runtime;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Numerics;

namespace Dalrilor.Automation.Calabash
{
    internal class CalabashWidget : Widget, IWidgetDisplayInformation
    {
        /// <summary>
        /// Cached result of GetHashCode. It is null until first computed and after HashCode
        /// changes.
        /// </summary>
        private int? managedHashCode;
        private BigInteger hashCode;

        private BigInteger parentHashCode;

        public CalabashWidget(BigInteger hashCode, BigInteger parentHashCode, MobileOperatingSystem operatingSystem, WidgetClassFactory widgetClassFactory) : base(widgetClassFactory)
        {
            this.HashCode = hashCode;
            this.ParentHashCode = parentHashCode;

            this.OperatingSystem = operatingSystem;
            // Widgets start visible. From overwrites this with the reported visibility.
            this.Visible = true;
        }

        /// <summary>
        /// Gets the HashCode for this widget.
        /// </summary>
        public BigInteger HashCode
        {
            get
            {
                return this.hashCode;
            }

            protected set
            {
                if (this.hashCode != value)
                {
                    // Clears the cached value so the next GetHashCode call uses the new hash.
                    this.managedHashCode = null;
                    this.hashCode = value;
                }
            }
        }


        public override string HashCodeString
        {
            get
            {
                return this.HashCode.ToString();
            }
        }

        /// <summary>
        /// Gets the hash value of the parent widget.
        /// </summary>
        public BigInteger ParentHashCode
        {
            get
            {
                return this.parentHashCode;
            }

            set
            {
                this.parentHashCode = value;
            }
        }

        /// <summary>
        /// Walks up the parent chain and skips hidden parents. Returns null when the root is
        /// reached without a visible ancestor.
        /// </summary>
        internal CalabashWidget VisibleAncestor
        {
            get
            {
                if (this.Parent == null)
                {
                    return null;
                }
                else
                {
                    CalabashWidget parent = this.Parent as CalabashWidget;

                    if (parent.Visible)
                    {
                        return parent;
                    }
                    else
                    {
                        return parent.VisibleAncestor;
                    }
                }
            }
        }

        public static CalabashWidget From(WidgetInformation widgetInformation, MobileOperatingSystem operatingSystem, WidgetClassFactory widgetClassFactory)
        {
            if (widgetInformation == null)
            {
                throw new ArgumentNullException(nameof(widgetInformation));
            }

            CalabashWidget newWidget = new CalabashWidget(widgetInformation.HashCode, widgetInformation.ParentHashCode, operatingSystem, widgetClassFactory);
            newWidget.ClassName = widgetInformation.ClassName;
            newWidget.Rectangle = widgetInformation.Rectangle.ToRectangle();
            newWidget.Text = widgetInformation.Text;

            if (!string.IsNullOrEmpty(widgetInformation.ReactTestId))
            {
                newWidget.Id = widgetInformation.ReactTestId;
            }

            if (!string.IsNullOrEmpty(widgetInformation.ReactNativeId))
            {
                newWidget.Id = widgetInformation.ReactNativeId;
            }

            if (!string.IsNullOrEmpty(widgetInformation.Id) &&
                !widgetInformation.Id.StartsWith("NoResourceEntry"))
            {
                // The assignments run in increasing priority, so a platform Id beats
                // ReactNativeId, which beats ReactTestId. Ids starting with "NoResourceEntry" are
                // skipped, so any React id set earlier stays.
                newWidget.Id = widgetInformation.Id;
            }

            newWidget.Visible = widgetInformation.Visible;

            foreach (string className in widgetInformation.ClassHierarchy)
            {
                newWidget.ClassNames.Add(className);
            }

            return newWidget;
        }

        public override WidgetDefinition GetSpyDefinition()
        {
            WidgetDefinition widgetDefinition = new WidgetDefinition();

            // The lookup keys on the hash alone, so it must match the element even while it is
            // hidden.
            widgetDefinition.IgnoreVisibility = true;

            // Each platform reports the hash under a different property name. Any other operating
            // system has no key and throws.
            switch (this.OperatingSystem)
            {
                case MobileOperatingSystem.Android:
                    widgetDefinition.Properties.Add("hashCode", this.HashCode.ToString());
                    break;

                case MobileOperatingSystem.iOS:
                    widgetDefinition.Properties.Add("hash", this.HashCode.ToString());
                    break;

                default:
                    throw new InvalidOperationException();
            }

            return widgetDefinition;
        }

        #region Equality members

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as CalabashWidget);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="widget">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public bool Equals(CalabashWidget widget)
        {
            // Only the element hash is compared. Null or a non-CalabashWidget is never equal.
            return widget != null
                && this.HashCode == widget.HashCode;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// An int containing a hash code value for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // Only the element hash is hashed, as Equals compares only that. The result is cached
            // until HashCode changes, since its setter clears the cache.
            if (!this.managedHashCode.HasValue)
            {
                unchecked // Overflow is fine, just wrap
                {
                    long hash = 17;

                    // Values above long.MaxValue are clamped so the explicit cast does not throw.
                    // For example, HashCode 5 gives 17 * 23 + 5 = 396.
                    hash = (hash * 23) + (long)BigInteger.Min(long.MaxValue, this.HashCode);

                    this.managedHashCode = (int)hash;
                }
            }

            return this.managedHashCode.Value;
        }

        #endregion
    }
}
