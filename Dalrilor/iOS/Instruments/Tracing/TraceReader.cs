/*
 * Reads a recorded trace as a forward-only sequence of measurements. FromStream parses a binary
 * property list and keyed-unarchives it into a collection of dictionaries. Each Read turns the
 * next dictionary into a ProcessMeasurement, SystemMeasurement or SystemMeasurementWithAttributes,
 * chosen by its Type entry. Reset rewinds the cursor so the same collection can be read again.
 */
using Claunia.PropertyList;
using Dalrilor;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.Devices.iOS.Webkit;
using Dalrilor.iOS.Instruments.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Dalrilor.iOS.Instruments.Tracing
{
    public class TraceReader
    {
        private readonly Collection<object> measurements;
        /// <summary>
        /// Index of the entry the next Read returns, from 0 up to the collection's count.
        /// </summary>
        private int currentIndex;

        public TraceReader(Collection<object> measurements)
        {
            this.measurements = measurements ?? throw new ArgumentNullException(nameof(measurements));
        }

        public static TraceReader FromStream(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            var dict = BinaryPropertyListParser.Parse(stream);
            // The cast throws InvalidCastException if the unarchived root is not a
            // Collection<object>.
            var measurements = (Collection<object>)NSKeyedUnarchiver.Unarchive(dict);

            return new TraceReader(measurements);
        }

        /// <summary>
        /// Returns null once every entry has been read: with three entries, three calls return
        /// measurements and the fourth returns null.
        /// </summary>
        public Measurement Read()
        {
            if (this.currentIndex >= this.measurements.Count)
            {
                return null;
            }

            var dictionary = (Dictionary<string, object>)this.measurements[this.currentIndex];
            var messageType = (MeasurementType)dictionary[@"Type"];
            // The cursor moves before the switch, so an entry with an unknown Type still throws,
            // but the next Read skips past it.
            this.currentIndex++;

            switch (messageType)
            {
                case MeasurementType.Processes:
                    return Mapper.MapToType<ProcessMeasurement>(dictionary, false);

                case MeasurementType.System:
                    return Mapper.MapToType<SystemMeasurement>(dictionary, false);

                case MeasurementType.SystemWithAttributes:
                    return Mapper.MapToType<SystemMeasurementWithAttributes>(dictionary, false);

                default:
                    throw new InstrumentsException(string.Format("Got an invalid entry type '{0}'", messageType));
            }
        }

        public void Reset()
        {
            this.currentIndex = 0;
        }
    }
}
