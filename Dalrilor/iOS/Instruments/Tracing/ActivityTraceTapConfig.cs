/*
 * Holds the tap settings and turns them into the archived form that the trace tap channel sends.
 * The MapperProperty attributes give each property its key and Order, Mapper.ToDictionary gathers
 * them, and NSKeyedArchiver wraps the result. The stream overload writes that same archive as a
 * binary plist.
 */
using Claunia.PropertyList;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.Devices.iOS.Webkit;
using System;

namespace Dalrilor.iOS.Instruments.Tracing
{
    public class ActivityTraceTapConfig
    {
        [MapperProperty("ur", Order = 1)]
        public int? WindowSize
        {
            get;
            set;
        }

        [MapperProperty("onlySignposts", Order = 2)]
        public bool OnlySignPosts
        {
            get;
            set;
        }

        [MapperProperty("excludeDebug", Order = 3)]
        public bool ExcludeDebug
        {
            get;
            set;
        }

        [MapperProperty("predicate", Order = 4)]
        public string Predicate
        {
            get;
            set;
        }

        [MapperProperty("bm", Order = 5)]
        public int Filter
        {
            get;
            set;
        }

        /// <summary>
        /// Shares Order 5 with Filter, so the order between these two keys depends on how the mapper
        /// breaks ties.
        /// </summary>
        [MapperProperty("excludeInfo", Order = 5)]
        public bool ExcludeInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Each call builds a fresh archive from the current property values, so a change made
        /// after one call shows up in the next.
        /// </summary>
        public NSDictionary Serialize()
        {
            var dictionary = Mapper.ToDictionary(this, false);

            return NSKeyedArchiver.FromObject(dictionary, null, NSKeyedArchiveOrder.Vato);
        }

        public void Serialize(System.IO.Stream stream)
        {
            // The null check runs before any serialization. The method writes to the stream but
            // neither seeks nor disposes it, so the caller keeps ownership.
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            NSDictionary config = this.Serialize();

            var plistWriter = new BinaryPropertyListWriter(stream)
            {
                ReuseObjectIds = false
            };

            plistWriter.Write(config);
        }
    }
}
