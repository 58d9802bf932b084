using System;

namespace Dalrilor.Common.Android
{
    public enum ScreenOrientation
    {
        Any = 0,
        /// <summary>
        /// The name Android's configuration gives the value 0 (no orientation known).
        /// </summary>
        Undefined = Any,
        /// <summary>
        /// The name the iOS drivers use for the value 0.
        /// </summary>
        Unspecified = Any,
        Portrait = 1,
        Landscape = 2,
        /// <summary>
        /// Kept so a stored 3 still maps to a name; references warn.
        /// </summary>
        [Obsolete("This constant was deprecated in API level 16.")]
        Square = 3,
    }
}
