/*
 * Gives read access to one activity record stored as a string-keyed dictionary; every property
 * looks its key up again on each access, and Attachments wraps each nested dictionary in an
 * XCTAttachment.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class Activity
    {
        private readonly Dictionary<string, object> dictionary;

        public Activity(Dictionary<string, object> dictionary)
        {
            // The dictionary is stored by reference, so later changes to it show through the
            // properties.
            this.dictionary = dictionary;
        }

        /// <summary>
        /// Indexer lookups throw KeyNotFoundException when a key is absent.
        /// </summary>
        public object Finish => this.dictionary["finish"];

        public object Start => this.dictionary["start"];

        /// <summary>
        /// The as operator yields null for a non-string value, whereas the cast in ActivityType
        /// throws InvalidCastException.
        /// </summary>
        public string Title => this.dictionary["title"] as string;

        /// <summary>
        /// Gets a unique identifier for the activity.
        /// </summary>
        public object Uuid => this.dictionary["uuid"];

        public object Snapshot => this.dictionary["snapshot"];

        public object SynthesizedEvent => this.dictionary["synthesizedEvent"];

        public object ElementsOfInterest => this.dictionary["elementsOfInterest"];

        public object ScreenImageData => this.dictionary["screenImageData"];

        public object DiagnosticReportData => this.dictionary["diagnosticReportData"];

        public string ActivityType => (string)this.dictionary["activityType"];

        public Collection<XCTAttachment> Attachments
        {
            get
            {
                Collection<XCTAttachment> attachments = new Collection<XCTAttachment>();
                // A new collection is built on every read; the foreach cast throws
                // InvalidCastException for any element that is not a dictionary.
                Collection <object> dictionaryAttachments = (Collection<object>)this.dictionary["attachments"];

                foreach (Dictionary<string, object> dictionaryAttachment in dictionaryAttachments)
                {
                    attachments.Add(new XCTAttachment(dictionaryAttachment));
                }

                return attachments;
            }
        }
    }
}
