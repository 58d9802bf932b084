/*
 * Builds a typed hardware description from the attribute dictionary the device returns.
 * FromDictionary unboxes fixed keys into properties. A missing required key throws
 * KeyNotFoundException, and a value boxed as another type throws InvalidCastException.
 */
using Melanzana.MachO;
using System;
using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Channels.DeviceInfo
{
    public class HardwareInformation
    {
        public int NumberOfPhysicalCpus { get; set; }

        public uint HardwareCpuSubtype { get; set; }

        public int NumberOfCpus { get; set; }

        public int SpeedOfCpus { get; set; }

        public MachCpuType HardwareCpuType { get; set; }

        public int HardwareCpu64BitCapable { get; set; }

        /// <summary>
        /// Builds a new <see cref="HardwareInformation"/> object from a dictionary of attributes.
        /// </summary>
        /// <param name="dictionary">A dictionary that contains hardware information.</param>
        public static HardwareInformation FromDictionary(Dictionary<string, object> dictionary)
        {
            // A null dictionary is rejected here, before any key lookup.
            ArgumentNullException.ThrowIfNull(dictionary);

            HardwareInformation info = new HardwareInformation();

            info.NumberOfPhysicalCpus = (int)dictionary["numberOfPhysicalCpus"];
            // The value arrives boxed as an int, so it has to be unboxed as int before converting;
            // unboxing straight to uint would throw InvalidCastException.
            info.HardwareCpuSubtype = (uint)(int)dictionary["hwCPUsubtype"];
            info.NumberOfCpus = (int)dictionary["numberOfCpus"];
            info.NumberOfPhysicalCpus = (int)dictionary["numberOfPhysicalCpus"];

            // This is the only optional key; when it is absent, SpeedOfCpus stays 0.
            if (dictionary.ContainsKey("speedOfCpus"))
            {
                info.SpeedOfCpus = (int)dictionary["speedOfCpus"];
            }

            // The enum cast accepts any int, including values with no named MachCpuType member.
            info.HardwareCpuType = (MachCpuType)(int)dictionary["hwCPUtype"];
            info.HardwareCpu64BitCapable = (int)dictionary["hwCPU64BitCapable"];

            return info;
        }
    }
}
