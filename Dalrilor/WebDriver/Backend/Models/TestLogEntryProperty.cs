/*
 * Stores one named string value attached to a test log entry. The entry ID and the name together
 * form the key, and TestLogEntry.GetProperty looks values up by name, ignoring case.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dalrilor.WebDriver.Backend.Models
{
    public class TestLogEntryProperty
    {
        [Key]
        public int TestLogEntry_ID { get; set; }

        [Key]
        [MaxLength(128)]
        public string Name { get; set; }

        [Required]
        public string Value { get; set; }

        /// <summary>
        /// Ties the navigation to the TestLogEntry_ID key column and keeps it out of JSON, so
        /// serializing properties does not pull in their entry.
        /// </summary>
        [ForeignKey("TestLogEntry_ID")]
        [JsonIgnore]
        public virtual TestLogEntry TestLogEntry { get; set; }

        public override string ToString()
        {
            return $"{this.TestLogEntry?.TestLogEntryId}: {this.Name} = {this.Value}";
        }
    }
}
