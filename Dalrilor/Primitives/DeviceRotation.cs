namespace Dalrilor.Primitives
{
    /// <summary>
    /// The direction the top of the screen points to. The values follow Android's surface
    /// orientation (0 to 3, a quarter turn each), which the Android provider casts to this type.
    /// <see cref="Right"/> and <see cref="Left"/> are the two landscape rotations.
    /// </summary>
    public enum DeviceRotation
    {
        /// <summary>
        /// The rotation could not be read.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// The natural (portrait) orientation.
        /// </summary>
        North = 0,

        /// <summary>
        /// Turned a quarter to the right (landscape).
        /// </summary>
        East = 1,

        /// <summary>
        /// Turned a quarter to the right (landscape), the same as <see cref="East"/>.
        /// </summary>
        Right = East,

        /// <summary>
        /// Upside down.
        /// </summary>
        South = 2,

        /// <summary>
        /// Turned a quarter to the left (landscape).
        /// </summary>
        West = 3,

        /// <summary>
        /// Turned a quarter to the left (landscape), the same as <see cref="West"/>.
        /// </summary>
        Left = West,
    }
}
