/*
 * Groups the configurations of one resource type under its package. The package is required, and
 * ToString summarizes the type's identifier and its configuration and entry counts.
 */
using System;
using System.Collections.Generic;

namespace Dalrilor.Common.Android
{
    public class ResourceType
    {
        public ResourceType(ResourcePackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            this.ResourceConfig = new List<ResourceConfig>();
            this.Package = package;
        }

        public ResourcePackage Package { get; private set; }

        public uint TypeId { get; set; }

        public string TypeName { get; set; }

        public List<ResourceConfig> ResourceConfig { get; set; }

        /// <summary>
        /// The entry count is taken from the first configuration only, and is 0 when there are no
        /// configurations.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "type {0} configCount={1} entryCount={2}",
                this.TypeId,
                this.ResourceConfig.Count,
                this.ResourceConfig.Count > 0 ? this.ResourceConfig[0].Resources.Count : 0);
        }
    }
}
