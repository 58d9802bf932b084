namespace Dalrilor.Devices.iOS.Webkit
{
    /// <summary>
    /// The order in which the <see cref="Mapper"/> writes the keys of a dictionary.
    /// </summary>
    public enum MapperPropertyOrder
    {
        /// <summary>
        /// By <see cref="MapperPropertyAttribute.Order"/>, then in declaration order.
        /// </summary>
        Default,
    }
}
