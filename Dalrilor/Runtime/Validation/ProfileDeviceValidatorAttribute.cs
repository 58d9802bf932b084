/*
 * Checks the devices in MobileTestSettings against the default iOS provisioning profile. Unless
 * the profile provisions all devices, each device from the iOS device provider with a non-empty ID
 * must appear in the profile's provisioned devices. The check uses the object instance, not the
 * validated value, and any null link in the chain from settings to the device list passes.
 */
using Dalrilor.iOS.Apps;
using Dalrilor.Runtime.UI;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Dalrilor.Runtime.Validation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ProfileDeviceValidatorAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (validationContext == null)
            {
                throw new ArgumentNullException(nameof(validationContext));
            }

            var settings = validationContext.ObjectInstance as MobileTestSettings;

            var devices = settings?.Devices;

            // Any null along this chain, including an object that isn't MobileTestSettings, leaves
            // nothing to compare, so validation passes.
            if (settings == null || devices == null ||
                settings.iOSSettings == null ||
                settings.iOSSettings.DefaultProfile == null ||
                settings.iOSSettings.DefaultProfile.ProvisioningProfile == null ||
                settings.iOSSettings.DefaultProfile.ProvisioningProfile.ProvisionedDevices == null)
            {
                return ValidationResult.Success;
            }

            IProvisioningProfile profile = settings.iOSSettings.DefaultProfile.ProvisioningProfile;

            if (!settings.iOSSettings.DefaultProfile.ProvisioningProfile.ProvisionsAllDevices)
            {
                // IDs are compared ignoring case; devices from other providers, or with an empty
                // ID, are never reported. The query is deferred, so Any and Select below each run
                // it again.
                var devicesNotInProvisioningProfile = devices.Where(
                    d => d.ProviderId == DeviceProviderIds.iOSDeviceProvider && !string.IsNullOrEmpty(d.DeviceId) &&
                    !profile.ProvisionedDevices.Contains(d.DeviceId, StringComparer.OrdinalIgnoreCase));

                if (devicesNotInProvisioningProfile.Any())
                {
                    string deviceIds = string.Join(", ", devicesNotInProvisioningProfile.Select(d => d.DeviceId));
                    // The message format gets the comma-separated missing IDs as {0} and the
                    // profile's file name as {1}; for example, two missing devices A and B give
                    // "A, B".
                    return new ValidationResult(string.Format(Properties.Resources.DeviceNotInProvisioningProfile, deviceIds, settings.iOSSettings.DefaultProfile.FullFileName), new string[] { validationContext.MemberName });
                }
            }

            return ValidationResult.Success;
        }
    }
}
