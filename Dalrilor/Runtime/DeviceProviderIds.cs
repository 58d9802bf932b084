using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides GUIDs for built-in device providers.
    /// </summary>
    public static class DeviceProviderIds
    {
        /// <summary>
        /// Gets the GUID of the Android device provider.
        /// </summary>
        public const string AndroidDeviceProviderId = "EF64B429-9C24-4D4D-A926-5ED446028C05";

        /// <summary>
        /// Gets the GUID of the iOS device provider.
        /// </summary>
        public const string iOSDeviceProviderId = "61FEE998-7171-4B09-9D8A-511136D30EC9";

        /// <summary>
        /// Gets the GUID of the Genymotion device provider.
        /// </summary>
        public const string GenymotionProviderId = "47B774A3-3355-40DA-9A48-475BA796E896";

        /// <summary>
        /// Gets the GUID of the Local Remote Test Kit (LocalRTK) device provider.
        /// </summary>
        public const string LocalRemoteTestKitProviderId = "4C469003-974F-4193-B02C-97D920DEC704";

        /// <summary>
        /// Gets the GUID of the XDE devide provider.
        /// </summary>
        public const string XdeDeviceProviderId = "8b9ab155-e6de-472a-9683-d62777845ac1";

        /// <summary>
        /// Gets the GUID of the Many.Mo device provider.
        /// </summary>
        public const string ManyMoDeviceProviderId = "af851c14-0b65-4d3b-bbbd-aab78d9302d4";

        /// <summary>
        /// Gets the GUID of the Android device provider.
        /// </summary>
        public static Guid AndroidDeviceProvider => new Guid(AndroidDeviceProviderId);

        /// <summary>
        /// Gets the GUID of the iOS device provider.
        /// </summary>
        public static Guid iOSDeviceProvider => new Guid(iOSDeviceProviderId);

        /// <summary>
        /// Gets the GUID of the Genymotion device provider.
        /// </summary>
        public static Guid GenymotionProvider => new Guid(GenymotionProviderId);

        /// <summary>
        /// Gets the GUID of the Local Remote Test Kit (LocalRTK) device provider.
        /// </summary>
        public static Guid LocalRemoteTestKitProvider => new Guid(LocalRemoteTestKitProviderId);

        /// <summary>
        /// Gets the GUID of the XDE devide provider.
        /// </summary>
        public static Guid XdeDeviceProvider => new Guid(XdeDeviceProviderId);

        /// <summary>
        /// Gets the GUID of the Many.Mo device provider.
        /// </summary>
        public static Guid ManyMoDeviceProvider => new Guid(ManyMoDeviceProviderId);
    }
}
