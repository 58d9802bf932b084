/*
 * Compares WidgetProperty instances by Name alone, unlike WidgetProperty.Equals, so two entries
 * with the same name count as one in hashed collections; Equals rejects null arguments, while
 * GetHashCode returns 0 for a null property.
 */
using System;
using System.Collections.Generic;

namespace Dalrilor.Runtime
{
    public class WidgetPropertyNameComparer : IEqualityComparer<WidgetProperty>
    {
        public bool Equals(WidgetProperty x, WidgetProperty y)
        {
            if (x == null)
            {
                throw new ArgumentNullException(nameof(x));
            }
            if (y == null)
            {
                throw new ArgumentNullException(nameof(y));
            }
            return string.Equals(x.Name, y.Name);
        }
        public int GetHashCode(WidgetProperty obj)
        {
            if (obj != null)
            {
                return obj.Name.GetHashCode();
            }
            return 0;
        }
    }
}
