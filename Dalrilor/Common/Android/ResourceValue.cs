/*
 * Holds one resource value together with the configuration it belongs to; that configuration is
 * required. The configuration, its type and the type's package together supply the combined
 * identifier and the text that ToString produces.
 */
using System;

namespace Dalrilor.Common.Android
{
    public class ResourceValue
    {
        public ResourceValue(ResourceConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            this.Config = config;
        }

        public ResourceConfig Config { get; private set; }

        public string Name { get; set; }

        public int Id { get; set; }

        public uint Flags { get; set; }

        public object Value { get; set; }

        public uint LongId
        {
            get
            {
                // The package id fills the top eight bits, TypeId plus one fills the next eight,
                // and Id fills the low sixteen. For example, package 0x7f, TypeId 1 and Id 5 give
                // 0x7f020005.
                return (this.Config.Type.Package.Id << 24) | ((this.Config.Type.TypeId + 1u) << 16) | (uint)Id;
            }
        }

        public override string ToString()
        {
            return string.Format("resource 0x{0:x8} {1}:{2}/{3} flags={4:x8}", this.LongId, this.Config.Type.Package.Name, this.Config.Type.TypeName, this.Name, Flags);
        }
    }
}
