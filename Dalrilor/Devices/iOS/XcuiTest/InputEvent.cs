/*
 * Models one input event read from JSON with Newtonsoft.Json: its names, when it happened and how
 * long it ran, and the start and end points with snapshots of the touched element and its
 * application.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    internal class InputEvent
    {
        public Collection<object> Names { get; set; }

        public double Timestamp { get; set; }

        public TimeSpan Duration { get; set; }

        // JSON payload sends values as strings not integers
        [JsonConverter(typeof(StringPointConverter))]
        public PointF? StartLocation { get; set; }

        /// <summary>
        /// Each snapshot is a nested XCElementSnapshot tree, read with the converters declared on
        /// that type.
        /// </summary>
        public XCElementSnapshot StartElementSnapshot { get; set; }

        public XCElementSnapshot StartApplicationSnapshot { get; set; }

        // JSON payload sends values as strings not integers
        [JsonConverter(typeof(StringPointConverter))]
        public PointF? EndLocation { get; set; }

        public XCElementSnapshot EndElementSnapshot { get; set; }

        public XCElementSnapshot EndApplicationSnapshot { get; set; }
    }
}
