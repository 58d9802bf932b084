/*
 * Describes an application under test, identified by its ID and version together. Equality and
 * hashing both use exactly those two fields, so two instances with the same pair match in sets and
 * dictionaries whatever their file data.
 */
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dalrilor.WebDriver.Backend.Models
{
    [ComplexType]
    public class Application
    {
        [Required]
        [MaxLength(128)]
        [Key]
        public string ID { get; set; }

        [Required]
        [MaxLength(128)]
        [Key]
        public string Version { get; set; }

        [Required]
        [MaxLength(128)]
        public string File { get; set; }

        /// <summary>
        /// Validation accepts only 0 to int.MaxValue, even though the property is a long.
        /// </summary>
        [Required]
        [Range(0, int.MaxValue)]
        public long FileSize { get; set; }

        public List<TestLog> TestLog { get; set; }

        public override string ToString()
        {
            return $"{this.ID} {this.Version}";
        }

        public override bool Equals(object obj)
        {
            var other = obj as Application;

            if (other == null)
            {
                return false;
            }

            return other.ID == this.ID && other.Version == this.Version;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.ID, this.Version);
        }
    }
}
