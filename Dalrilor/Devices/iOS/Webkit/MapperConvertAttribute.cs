using System;

namespace Dalrilor.Devices.iOS.Webkit
{
    /// <summary>
    /// Tells the <see cref="Mapper"/> to read a property through an <see cref="IMapperConverter"/>
    /// instead of mapping the dictionary it holds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class MapperConvertAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MapperConvertAttribute"/> class.
        /// </summary>
        /// <param name="converterType">
        /// A type which implements <see cref="IMapperConverter"/> and has a parameterless constructor.
        /// </param>
        public MapperConvertAttribute(Type converterType)
        {
            this.ConverterType = converterType ?? throw new ArgumentNullException(nameof(converterType));
        }

        /// <summary>
        /// Gets the type of the converter.
        /// </summary>
        public Type ConverterType { get; private set; }
    }
}
