/*
 * Represents one test run with its outcome, start time and the application, device and operating
 * system it ran against. Its entries are left out of normal JSON output; TestLogExport adds them
 * back under their own key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dalrilor.WebDriver.Backend.Models
{
    public class TestLog
    {
        /// <summary>
        /// Starts with empty related objects and an empty entry list, so callers can set fields on
        /// Application, Device or OperatingSystem right after construction without a null check.
        /// </summary>
        public TestLog()
        {
            this.Application = new Application();
            this.Device = new Device();
            this.OperatingSystem = new OperatingSystem();
            
            this.TestLogEntries = new List<TestLogEntry>();
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int TestLogId { get; set; }

        public Guid SessionId { get; set; }


        [Required]
        [MaxLength(128)]
        public string Name { get; set; }

        [Required]
        public TestOutcome Outcome { get; set; }

        [Required]
        public DateTime Started { get; set; }

        public Application Application { get; set; }

        public Device Device { get; set; }

        public OperatingSystem OperatingSystem { get; set; }

        public bool? Passed { get; set; }

        public string ErrorMessage { get; set; }

        public string StackTrace { get; set; }

        [JsonIgnore]
        public List<TestLogEntry> TestLogEntries { get; set; }

        public override string  ToString()
        {
            // The device part comes from Device.ToString, giving text such as "12: Login on
            // <manufacturer> <model>".
            return $"{this.TestLogId}: {this.Name} on {this.Device}";
        }
    }
}
