/*
 * Wraps a decoded message dictionary for one stream. The constructor rejects it unless it has an
 * integer stream entry and either a string control entry or a data entry holding bytes. The
 * properties then read those entries, returning null for whichever of control or data is absent.
 */
namespace Dalrilor.iOS.Instruments.Tracing
{
    using System;
    using System.Collections.Generic;

    public class StreamData
    {
        private readonly Dictionary<string, object> dictionary;

        public StreamData(Dictionary<string, object> dictionary)
        {
            this.dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));

            // Control and data may both be present; the check needs only one of them.
            if (!dictionary.ContainsKey("stream") || !(dictionary["stream"] is int) || (!HasControl(dictionary) && !HasData(dictionary)))
            {
                throw new ArgumentOutOfRangeException(nameof(dictionary));
            }
        }

        /// <summary>
        /// Leaves the dictionary null, so the base getters would throw NullReferenceException; only
        /// a subclass that overrides the virtual properties can use this.
        /// </summary>
        protected StreamData()
        {
        }

        public virtual int Stream
        {
            get { return (int)this.dictionary["stream"]; }
        }

        public virtual string Control
        {
            get
            {
                if (!HasControl(this.dictionary))
                {
                    return null;
                }

                return (string)this.dictionary["control"];
            }
        }

        public virtual byte[] Data
        {
            get
            {
                if (!HasData(this.dictionary))
                {
                    return null;
                }

                // The bytes sit one level down, under the NS.data key of the nested data
                // dictionary.
                return (byte[])((Dictionary<string, object>)this.dictionary["data"])["NS.data"];
            }
        }

        private static bool HasData(Dictionary<string, object> dictionary)
        {
            return dictionary.ContainsKey("data") &&
                dictionary["data"] is Dictionary<string, object> &&
                ((Dictionary<string, object>)dictionary["data"]).ContainsKey("NS.data") &&
                ((Dictionary<string, object>)dictionary["data"])["NS.data"] is byte[];
        }

        private static bool HasControl(Dictionary<string, object> dictionary)
        {
            return dictionary.ContainsKey("control") && dictionary["control"] is string;
        }
    }
}
