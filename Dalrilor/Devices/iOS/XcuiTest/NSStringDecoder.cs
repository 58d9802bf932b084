/*
 * Reads the text out of an archived string dictionary under the NS.string key; Convert lets the
 * mapper reach the same Decode through IMapperConverter.
 */
using Dalrilor.Devices.iOS.Webkit;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class NSStringDecoder : IMapperConverter
    {
        public static string Decode(Dictionary<string, object> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // A missing key or a non-string value throws InvalidDataException, but a null value
            // passes, and Decode then returns null.
            if (!values.ContainsKey("NS.string") || (values["NS.string"] != null && !(values["NS.string"] is string)))
            {
                throw new InvalidDataException();
            }

            return (string)values["NS.string"];
        }

        public object Convert(Dictionary<string, object> value)
        {
            return NSStringDecoder.Decode(value);
        }
    }
}
