/*
 * Identifies an accessibility element within a snapshot by hash, element type, context, ids and
 * platform; the MapperProperty attributes bind members to hyphenated archive keys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dalrilor.Devices.iOS.Webkit;
using System.Collections.Generic;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    internal class XCAccessibilityElement
    {
        /// <summary>
        /// Gets or sets the <c>hash</c> of the element.
        /// </summary>
        [MapperProperty("element-or-hash")]
        public long ElementOrHash { get; set; }

        /// <summary>
        /// StringEnumConverter writes the element type to JSON as its enum member name.
        /// </summary>
        [MapperProperty("element-type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public XCUIElementType ElementType { get; set; }

        /// <summary>
        /// The context id of the accessibility element provider
        /// </summary>
        public string Context { get; set; }

        [MapperProperty("element-id")]
        public int ElementId { get; set; }

        public int ProcessIdentifier { get; set; }

        [MapperProperty("origin-platform")]
        public int OriginPlatform { get; set; }

        /// <summary>
        /// Payload and EncodingVersion are left out of JSON output and input by JsonIgnore.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, object> Payload { get; set; }

        [MapperProperty("encoding-version")]
        [JsonIgnore]
        public int EncodingVersion { get; set; }
    }
}
