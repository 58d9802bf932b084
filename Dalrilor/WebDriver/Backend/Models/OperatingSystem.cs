/*
 * Describes an operating system by name and version, which together form its key. ToString, Equals
 * and GetHashCode all use that same pair, so equal instances hash alike; e.g. Name "Android" with
 * Version "7.0" prints as "Android 7.0".
 */
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dalrilor.WebDriver.Backend.Models
{
    [ComplexType]
    public class OperatingSystem
    {
        [Required]
        [MaxLength(128)]
        [Key]
        public string Name { get; set; }

        [Required]
        [MaxLength(128)]
        [Key]
        public string Version { get; set; }

        public List<TestLog> TestLogs { get; set; }

        public override string ToString()
        {
            return $"{this.Name} {this.Version}";
        }

        public override bool Equals(object obj)
        {
            var other = obj as OperatingSystem;

            if (other == null)
            {
                return false;
            }

            return other.Name == this.Name && other.Version == this.Version;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.Name, this.Version);
        }
    }
}
