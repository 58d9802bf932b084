/*
 * Models one node of a user interface snapshot tree: label, frame, element type, state flags, size
 * classes and accessibility elements, with Children holding nested nodes of the same type. Mapper
 * attributes decode archived string and rectangle values, and JSON attributes control how frames
 * and enums are written.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dalrilor.Devices.iOS.Webkit;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    // Some additional attributes can be found here:
    // https://chromium.googlesource.com/external/WebKit/Source/WebCore/+/c03335cac882ca9a1bd12c35e926c59b4c3dd94b/platform/ios/wak/WAKScreen.mm
    // WAKScreen::elementAttributeValue
    internal class XCElementSnapshot
    {
        /// <summary>
        /// Label and PlaceholderValue come from archived string dictionaries through
        /// NSStringDecoder, so either may be null.
        /// </summary>
        [MapperConvert(typeof(NSStringDecoder))]
        public string Label { get; set; }

        public XCAccessibilityElement ParentAccessibilityElement { get; set; }

        public long Traits { get; set; }

        /// <summary>
        /// The frame is decoded from an archived rectangle string and written to JSON as an object
        /// with X, Y, Width and Height.
        /// </summary>
        [MapperConvert(typeof(NSRectangleDecoder))]
        [JsonConverter(typeof(StringRectangleConverter))]
        public RectangleF Frame { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public UIUserInterfaceSizeClass HorizontalSizeClass { get; set; }

        public XCAccessibilityElement AccessibilityElement { get; set; }

        public Dictionary<string, object> AdditionalAttributes { get; set; }

        public object Value { get; set; }

        public string Identifier { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public XCUIElementType ElementType { get; set; }

        public bool Enabled { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public UIUserInterfaceSizeClass VerticalSizeClass { get; set; }

        public Collection<object> UserTestingAttributes { get; set; }

        public Collection<XCElementSnapshot> Children { get; set; }

        public bool HasKeyboardFocus { get; set; }

        public bool IsMainWindow { get; set; }

        public bool Selected { get; set; }

        [MapperConvert(typeof(NSStringDecoder))]
        public string PlaceholderValue { get; set; }
    }
}
