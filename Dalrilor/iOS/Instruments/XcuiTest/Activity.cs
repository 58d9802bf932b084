/*
 * Wraps a dictionary describing an XCUITest activity and exposes its entries as properties,
 * reading the dictionary on each access. Required keys throw KeyNotFoundException when absent,
 * optional ones return null, and attachments are rebuilt from the nested list on every read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    public class Activity
    {
        /// <summary>
        /// Stores the data associated with this
        /// Xcode activity.
        /// </summary>
        private readonly Dictionary<string, object> dictionary;

        /// <summary>
        /// Initializes a new instance of the <see cref="Activity"/> class.
        /// </summary>
        /// <param name="dictionary">
        /// Stores the data associated with this Xcode activity.
        /// </param>
        public Activity(Dictionary<string, object> dictionary)
        {
            // The reference is kept as given, so later changes to the dictionary show through the
            // properties; a null argument is accepted here and only fails with a
            // NullReferenceException on first property access.
            this.dictionary = dictionary;
        }

        public object Finish
        {
            get { return this.dictionary["finish"]; }
        }

        public object Start
        {
            get { return this.dictionary["start"]; }
        }

        public string Title
        {
            // The as cast returns null for a non-string value, unlike ActivityType, whose direct
            // cast throws InvalidCastException instead.
            get { return this.dictionary["title"] as string; }
        }

        public object Uuid
        {
            get { return this.dictionary["uuid"]; }
        }

        public object Snapshot
        {
            get
            {
                // Checking ContainsKey first turns a missing key into null rather than an
                // exception; a key present with a null value also returns null.
                if (!this.dictionary.ContainsKey("snapshot"))
                {
                    return null;
                }

                return this.dictionary["snapshot"];
            }
        }

        public object SynthesizedEvent
        {
            get
            {
                if (!this.dictionary.ContainsKey("synthesizedEvent"))
                {
                    return null;
                }

                return this.dictionary["synthesizedEvent"];
            }
        }

        public object ElementsOfInterest
        {
            get
            {
                if (!this.dictionary.ContainsKey("elementsOfInterest"))
                {
                    return null;
                }

                return this.dictionary["elementsOfInterest"];
            }
        }

        public object ScreenImageData
        {
            get
            {
                if (!this.dictionary.ContainsKey("screenImageData"))
                {
                    return null;
                }

                return this.dictionary["screenImageData"];
            }
        }

        public object DiagnosticReportData
        {
            get
            {
                if (!this.dictionary.ContainsKey("diagnosticReportData"))
                {
                    return null;
                }

                return this.dictionary["diagnosticReportData"];
            }
        }

        public string ActivityType
        {
            get
            {
                return (string)this.dictionary["activityType"];
            }
        }

        public Collection<XCTAttachment> Attachments
        {
            get
            {
                var result = new Collection<XCTAttachment>();

                // The attachments entry must be a Collection of object whose items are
                // string-keyed dictionaries, or the casts throw InvalidCastException; a missing
                // key throws KeyNotFoundException.
                foreach (Dictionary<string, object> attachment in (Collection<object>)this.dictionary["attachments"])
                {
                    result.Add(new XCTAttachment(attachment));
                }

                return result;
            }
        }
    }
}
