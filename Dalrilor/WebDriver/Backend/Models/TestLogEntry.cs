using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Dalrilor.WebDriver.Backend.Models
{
    /// <summary>
    /// One timestamped step of a test run, with an optional screenshot and named properties.
    /// </summary>
    public class TestLogEntry
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int TestLogEntryId { get; set; }

        [Required]
        [MaxLength(128)]
        public string Type { get; set; }

        [Required]
        [MaxLength(128)]
        public string Header { get; set; }

        [Required]
        public DateTime Timestamp { get; set; }

        [Required]
        public TimeSpan Duration { get; set; }

        [MaxLength(256)]
        public string Widget { get; set; }

        /// <summary>
        /// Screenshot bytes stay out of JSON; HasScreenshot signals whether they exist.
        /// </summary>
        [JsonIgnore]
        public byte[] Screenshot { get; set; }

        [Required]
        public bool Success { get; set; }

        [JsonIgnore]
        public TestLog TestLog { get; set; }

        /// <summary>
        /// Foreign key to the owning TestLog; deleting the log cascades to its entries.
        /// </summary>
        public int TestLogId { get; set; }

        [JsonIgnore]
        public virtual ICollection<TestLogEntryProperty> TestLogEntryProperties { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this row has screenshot data or not. Used for queries from
        /// the web UI so only two bits are transferred from the database.
        /// </summary>
        public bool HasScreenshot { get; set; }

        /// <summary>
        /// Gets or sets the device log.
        /// </summary>
        public string DeviceLog { get; set; }

        /// <summary>
        /// Looks a property up by name, ignoring case. Returns null when none matches; throws when
        /// more than one matches that way, and throws when TestLogEntryProperties is null.
        /// </summary>
        public string GetProperty(string name)
        {
            var property = this.TestLogEntryProperties.SingleOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

            return property?.Value;
        }

        public override string ToString()
        {
            // The null-conditional keeps this safe to call when TestLog is not loaded.
            return $"{this.TestLog?.TestLogId}: {this.Header}";
        }
    }
}
