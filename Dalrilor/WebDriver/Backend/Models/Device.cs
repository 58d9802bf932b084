/*
 * Describes a device that tests run on, with a key made of Provider and SerialNumber. ToString,
 * Equals and GetHashCode use Manufacturer and Model instead, so two devices from different
 * providers with the same manufacturer and model compare equal and hash alike.
 */
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Dalrilor.Primitives;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dalrilor.WebDriver.Backend.Models
{
    public class Device
    {
        [Required]
        [MaxLength(128)]
        public string Name { get; set; }

        [Required]
        [MaxLength(128)]
        public string Model { get; set; }

        [Required]
        [MaxLength(128)]
        public string Manufacturer { get; set; }

        [Required]
        [MaxLength(128)]
        [Key]
        public string Provider { get; set; }

        [Required]
        [MaxLength(128)]
        [Key]
        public string SerialNumber { get; set; }

        [Required]
        public CpuType CpuType { get; set; }

        /// <summary>
        /// Width and height validate as non-negative, so zero passes.
        /// </summary>
        [Required]
        [Range(0, int.MaxValue)]
        public int ScreenWidth { get; set; }

        [Required]
        [Range(0, int.MaxValue)]
        public int ScreenHeight { get; set; }

        public List<TestLog> TestLogs { get; set; }

        public override string ToString()
        {
            return $"{this.Manufacturer} {this.Model}";
        }

        public override bool Equals(object obj)
        {
            var other = obj as Device;

            if (other == null)
            {
                return false;
            }

            // String == treats two nulls as equal, so two devices that both lack a manufacturer
            // and a model compare equal.
            return other.Manufacturer == this.Manufacturer && other.Model == this.Model;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.Manufacturer, this.Model);
        }
    }
}
