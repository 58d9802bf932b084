using System;

namespace Dalrilor.Devices.iOS.Webkit
{
    /// <summary>
    /// Names the property list key a property is mapped to by the <see cref="Mapper"/>, and the
    /// position of that key when a dictionary is written.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class MapperPropertyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MapperPropertyAttribute"/> class.
        /// </summary>
        public MapperPropertyAttribute()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MapperPropertyAttribute"/> class.
        /// </summary>
        /// <param name="propertyName">
        /// The key of the property in the property list.
        /// </param>
        public MapperPropertyAttribute(string propertyName)
        {
            this.PropertyName = propertyName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MapperPropertyAttribute"/> class.
        /// </summary>
        /// <param name="order">
        /// The position of the key when a dictionary is written.
        /// </param>
        public MapperPropertyAttribute(int order)
        {
            this.Order = order;
        }

        /// <summary>
        /// Gets or sets the key of the property in the property list; <see langword="null"/> for
        /// the name of the property itself.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the position of the key when a dictionary is written. Keys without an
        /// order follow the ordered ones.
        /// </summary>
        public int Order { get; set; } = int.MaxValue;

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="Mapper.ToDictionary(object, bool)"/>
        /// writes the value of the property as it is, without converting it to plain values (so an
        /// archivable collection keeps its own type).
        /// </summary>
        public bool SerializeAsIs { get; set; }
    }
}
