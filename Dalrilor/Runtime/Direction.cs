using System.Runtime.Serialization;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// The EnumMember values are the lowercase names used when a direction is serialized, so
    /// renaming a member does not change the wire form.
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// No direction
        /// </summary>
        [EnumMember(Value = "none")]
        None,

        /// <summary>
        /// Scroll up
        /// </summary>
        [EnumMember(Value = "up")]
        Up,

        /// <summary>
        /// Scroll down
        /// </summary>
        [EnumMember(Value = "down")]
        Down,

        /// <summary>
        /// Scroll left
        /// </summary>
        [EnumMember(Value = "left")]
        Left,

        /// <summary>
        /// Scroll right
        /// </summary>
        [EnumMember(Value = "right")]
        Right,

        /// <summary>
        /// Scrolls forward, to the content below: the same as <see cref="Down"/>.
        /// </summary>
        [EnumMember(Value = "forward")]
        FORWARD = Down,

        /// <summary>
        /// Scrolls backward, to the content above: the same as <see cref="Up"/>.
        /// </summary>
        [EnumMember(Value = "backward")]
        BACKWARD = Up,
    }
}
