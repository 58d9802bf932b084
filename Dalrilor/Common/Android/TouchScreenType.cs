/*
 * Touchscreen type codes; Stylus (2) is kept so the value can still be named, but it is marked
 * obsolete.
 */
using System;

namespace Dalrilor.Common.Android
{
    public enum TouchScreenType
    {
        Any = 0,
        NoTouch = 1,
        [Obsolete("This constant was deprecated in API level 16.")]
        Stylus = 2,
        Finger = 3,
    }
}
