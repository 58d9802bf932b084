using AndroidXml.Res;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// Represents a resource package.
    /// </summary>
    /// <remarks>
    /// A single package contains all resources for a single application, usually the
    /// <see cref="ResourcePackageGroup"/> result will have more its package.
    /// </remarks>
    public class ResourcePackage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourcePackage"/> class.
        /// </summary>
        public ResourcePackage()
        {
            this.ResourceTypes = new List<ResourceType>();
        }

        /// <summary>
        /// Gets or sets the index of this <see cref="ResourcePackage"/> in the <see cref="ResourceTable"/>.
        /// </summary>
        public uint Index { get; set; }

        /// <summary>
        /// Gets or sets the identifier of this resource package.
        /// </summary>
        public uint Id { get; set; }

        /// <summary>
        /// Gets or sets the name of this resource package.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets a collection of all types of resources that exist for this resource package.
        /// </summary>
        public List<ResourceType> ResourceTypes { get; private set; }

        /// <summary>
        /// Retrieves a resource from this <see cref="ResourcePackage"/> based on its resource identifier.
        /// </summary>
        /// <param name="token">
        /// The identifier of the resource.
        /// </param>
        public ResourceValue GetResource(string token)
        {
            return GetResource(token, null);
        }

        /// <summary>
        /// Retrieves a resource from this <see cref="ResourcePackage"/> based on its resource identifier.
        /// </summary>
        /// <param name="token">
        /// The identifier of the resource.
        /// </param>
        /// <param name="deviceConfig">
        /// The resource configuration of the device for which to retrieve the configuration. Allows retrieval
        /// of different resources depending on the current device configuration (e.g. dependent on the current language
        /// of the device).
        /// </param>
        public ResourceValue GetResource(string token, ResourceConfig deviceConfig)
        {
            // This accepts the "@XXXXXXXX" form and resolves it through the integer overload.
            int tokenInt = ParseToken(token);
            return GetResource(tokenInt, deviceConfig);
        }

        /// <summary>
        /// Retrieves a resource from this <see cref="ResourcePackage"/> based on its resource identifier.
        /// </summary>
        /// <param name="token">
        /// The identifier of the resource.
        /// </param>
        public ResourceValue GetResource(int token)
        {
            return GetResource(token, null);
        }

        /// <summary>
        /// Retrieves a resource from this <see cref="ResourcePackage"/> based on its resource identifier.
        /// </summary>
        /// <param name="token">
        /// The identifier of the resource.
        /// </param>
        /// <param name="deviceConfig">
        /// The resource configuration of the device for which to retrieve the configuration. Allows retrieval
        /// of different resources depending on the current device configuration (e.g. dependent on the current language
        /// of the device).
        /// </param>
        public ResourceValue GetResource(int token, ResourceConfig deviceConfig)
        {
            // This splits the identifier into the package, type and entry fields.
            ParseToken(token, out int packageId, out int typeId, out int resourceId);

            // An identifier from another package is rejected instead of being resolved against
            // this package's types.
            if (this.Id != packageId)
            {
                throw new ArgumentOutOfRangeException(nameof(token));
            }

            // The type field of the identifier is one-based, while TypeId is compared as
            // zero-based. For example, type 0x02 selects the type whose TypeId is 1.
            var type = ResourceTypes.SingleOrDefault(r => r.TypeId == typeId - 1);

            if (type == null)
            {
                throw new ArgumentOutOfRangeException(nameof(token));
            }

            ResourceConfig availableConfig = null;

            if (deviceConfig == null)
            {
                // With no device configuration, configurations that leave Language null sort
                // first. Among those, the highest DPI wins.
                var candidates = type.ResourceConfig
                        .Where(c => c.Resources.Any(r => r.Id == resourceId))
                        .OrderByDescending(c => c.Language != null ? 0 : 1) // Prefer default resources over language-specific resources
                        .ThenByDescending(c => c.ScreenPixelDensity.GetDpi()).ToArray(); // Within each group, prefer the configuration with the highest DPI

                var entryValues = candidates.Select(c => c.Resources.Single(r => r.Id == resourceId)).ToArray();

                // FirstOrDefault gives null when no configuration holds this entry.
                availableConfig = candidates.FirstOrDefault();
            }
            else
            {
                var availableConfigs = type.ResourceConfig
                .Where(resourceConfig => resourceConfig.Resources.Any(r => r.Id == resourceId))
                .ToList();

                // Only the configurations that contain this entry are offered to the matcher.
                availableConfig = ResourceConfigMatcher.Match(deviceConfig, availableConfigs);
            }

            // Single throws if the chosen configuration holds the entry id more than once.
            return availableConfig.Resources.Single(r => r.Id == resourceId);
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents the <see cref="ResourcePackage"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents the <see cref="ResourcePackage"/>.
        /// </returns>
        public override string ToString()
        {
            return $"Package {this.Index} id=0x{this.Id:X2} name={this.Name}";
        }

        /// <summary>
        /// Parses a resource identifier.
        /// </summary>
        /// <param name="token">
        /// The resource identifier to parse.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="token"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="token"/> does not represent a valid resource identifier.
        /// </exception>
        internal static int ParseToken(string token)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            // Format is '@' followed by eight hex digits, e.g. @7F02009D
            if (!token.StartsWith("@", StringComparison.OrdinalIgnoreCase) || token.Length != 9)
            {
                throw new ArgumentOutOfRangeException(nameof(token));
            }

            return int.Parse(token.Substring(1, 8), NumberStyles.HexNumber);
        }

        /// <summary>
        /// Parses a resource identifier.
        /// </summary>
        /// <param name="token">
        /// The resource identifier.
        /// </param>
        internal static void ParseToken(int token, out int packageId, out int typeId, out int resourceId)
        {
            // Resource IDs are a 32-bit integer, broken down into 3 parts:
            // Package ID - Consists of the 8 most significant bits
            // Type ID - Consists of 8 bits that follow the package ID
            // Entry (resource) ID - Consists of the 16 least significant bits
            packageId = token >> 24;
            // For example, 0x7F02009D gives packageId 0x7F, typeId 0x02 and resourceId 0x009D.
            typeId = (token >> 16) - (packageId << 8);
            resourceId = token - (packageId << 24) - (typeId << 16);
        }
    }
}
