using AndroidXml.Res;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// Represents a collection of resource packages.
    /// </summary>
    public class ResourcePackageGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourcePackageGroup"/> class.
        /// </summary>
        public ResourcePackageGroup()
        {
            this.Packages = new List<ResourcePackage>();
        }

        /// <summary>
        /// Gets a collection of the resource packages that have been requested by the source APK.
        /// </summary>
        public List<ResourcePackage> Packages { get; private set; }

        /// <summary>
        /// Gets or sets all application-wide string constants that the source APK uses.
        /// </summary>
        public List<string> Strings { get; set; }

        /// <summary>
        /// Retrieves a resource from this <see cref="ResourcePackageGroup"/> based on its resource identifier.
        /// </summary>
        /// <param name="token">
        /// The identifier of the resource.
        /// </param>
        public ResourceValue GetResource(string token)
        {
            return GetResource(token, null);
        }

        /// <summary>
        /// Retrieves a resource from this <see cref="ResourcePackageGroup"/> based on its resource identifier.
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
            int tokenInt = ResourcePackage.ParseToken(token);
            return GetResource(tokenInt, deviceConfig);
        }

        /// <summary>
        /// Retrieves a resource from this <see cref="ResourcePackageGroup"/> based on its resource identifier.
        /// </summary>
        /// <param name="token">
        /// The identifier of the resource.
        /// </param>
        public ResourceValue GetResource(int token)
        {
            return GetResource(token, null);
        }

        /// <summary>
        /// Retrieves a resource from this <see cref="ResourcePackageGroup"/> based on its resource identifier.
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
            // Only the package field is used here. The full token is passed on so that the package
            // can split it again.
            ResourcePackage.ParseToken(token, out int packageId, out int typeId, out int resourceId);

            // SingleOrDefault throws if two packages share an id, and gives null if none has this
            // id.
            var package = this.Packages.SingleOrDefault(p => p.Id == packageId);

            if (package == null)
            {
                throw new ArgumentOutOfRangeException(nameof(token));
            }

            return package.GetResource(token, deviceConfig);
        }

        public object GetResourceValue(string token)
        {
            return GetResourceValue(token, null);
        }

        public object GetResourceValue(string token, ResourceConfig deviceConfig)
        {
            int tokenInt = ResourcePackage.ParseToken(token);
            return GetResourceValue(tokenInt, deviceConfig);
        }

        public object GetResourceValue(int token)
        {
            return GetResourceValue(token, null);
        }

        public object GetResourceValue(int token, ResourceConfig deviceConfig)
        {
            ResourceValue result = GetResource(token, deviceConfig);

            // A reference is followed to its target with the same device configuration, so chains
            // of references resolve to the final value.
            if (result.Value is ResTable_ref reference && reference.Ident.HasValue)
            {
                return GetResourceValue((int)reference.Ident.Value, deviceConfig);
            }

            // String values are stored as indices into the group's Strings list.
            if (result.Value is ResStringPool_ref stringRef)
            {
                // A missing index or one past the end of Strings yields null instead of throwing.
                if (!stringRef.Index.HasValue || stringRef.Index.Value >= Strings.Count)
                {
                    return null;
                }

                return this.Strings[(int)stringRef.Index.Value];
            }

            // Any other value kind is returned unchanged.
            return result.Value;
        }
    }
}
