// Stand-in for Apple's developer portal (a sign-in web service that can't be had here): writes the
// XML property lists it answers with and puts into provisioning profiles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace DeveloperPortal
{
    /// <summary>
    /// Writes strings, integers, booleans, dates, data, dictionaries and lists as an XML property list.
    /// </summary>
    internal static class PropertyListWriter
    {
        public static string Write(IDictionary<string, object> root)
        {
            var document = new XDocument(
                new XDeclaration("1.0", "UTF-8", null),
                new XDocumentType("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null),
                new XElement("plist", new XAttribute("version", "1.0"), PropertyListWriter.ToElement(root)));

            return document.Declaration + "\n" + document.ToString();
        }

        private static XElement ToElement(object value)
        {
            switch (value)
            {
                case string text:
                    return new XElement("string", text);
                case bool flag:
                    return new XElement(flag ? "true" : "false");
                case int _:
                case long _:
                    return new XElement("integer", Convert.ToString(value, CultureInfo.InvariantCulture));
                case DateTime date:
                    return new XElement("date", date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
                case byte[] data:
                    return new XElement("data", Convert.ToBase64String(data));
                case IDictionary<string, object> dictionary:
                    return new XElement("dict", dictionary.SelectMany(p => new[] { new XElement("key", p.Key), PropertyListWriter.ToElement(p.Value) }));
                case IEnumerable list:
                    return new XElement("array", list.Cast<object>().Select(PropertyListWriter.ToElement));
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), $"A {value?.GetType()} can't be written to a property list.");
            }
        }
    }
}
