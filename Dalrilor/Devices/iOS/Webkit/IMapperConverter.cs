using System.Collections.Generic;

namespace Dalrilor.Devices.iOS.Webkit
{
    /// <summary>
    /// Converts a property list dictionary into the value of a property.
    /// </summary>
    public interface IMapperConverter
    {
        /// <summary>
        /// Converts <paramref name="value"/>.
        /// </summary>
        /// <param name="value">
        /// The dictionary read from the property list.
        /// </param>
        /// <returns>
        /// The value to assign to the property.
        /// </returns>
        object Convert(Dictionary<string, object> value);
    }
}
