/*
 * Builds a ResourceConfig from a device configuration written as a JSON object. The stream
 * overload reads all the text and passes it to the string overload, which maps each named property
 * onto a field. Screen density is bucketed into a ScreenPixelDensity class rather than kept as a
 * number. Any failure while parsing or mapping is rethrown as an AndroidResourcesException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dalrilor.Common.Android
{
    public static class DeviceConfigurationReader
    {
        /// <summary>
        /// Reads the whole stream as text with the reader's default encoding detection, then parses
        /// it with the string overload.
        /// </summary>
        public static async Task<ResourceConfig> Read(Stream stream)
        {
            return DeviceConfigurationReader.Read(await new StreamReader(stream).ReadToEndAsync().ConfigureAwait(false));
        }

        /// <summary>
        /// Every listed property must be present. JObject.Property returns null for a missing name,
        /// so the NullReferenceException, like any failed conversion, falls into the catch below.
        /// Integers cast to enums are not range-checked.
        /// </summary>
        public static ResourceConfig Read(string json)
        {
            try
            {
                JObject configuration = JObject.Parse(json);

                return new ResourceConfig()
                {
                    AvailableHeight = configuration.Property("screenHeightDp").Value.Value<int>(),
                    AvailableWidth = configuration.Property("screenWidthDp").Value.Value<int>(),
                    KeyboardAvailability = (KeyboardAvailability)configuration.Property("keyboardAvailability").Value.Value<int>(),
                    Language = configuration.Property("language").Value.Value<string>(),
                    Mcc = configuration.Property("mcc").Value.Value<ushort>(),
                    Mnc = configuration.Property("mnc").Value.Value<ushort>(),
                    NavigationKeyAvailability = (NavigationKeyAvailability)configuration.Property("navigationKeyAvailability").Value.Value<int>(),
                    NightMode = (NightMode)configuration.Property("nightMode").Value.Value<int>(),
                    NonTouchNavigationMethod = (NonTouchNavigationMethod)configuration.Property("nonTouchNavigationMethod").Value.Value<int>(),
                    PlatformVersion = configuration.Property("platformVersion").Value.Value<int>(),
                    PrimaryTextInputMethod = (PrimaryTextInputMethod)configuration.Property("primaryTextInputMethod").Value.Value<int>(),
                    Region = configuration.Property("region").Value.Value<string>(),
                    ScreenAspect = (ScreenAspect)configuration.Property("screenAspect").Value.Value<int>(),
                    ScreenOrientation = (ScreenOrientation)configuration.Property("screenOrientation").Value.Value<int>(),
                    ScreenPixelDensity = DeviceConfigurationReader.EstimateScreenPixelDensity(configuration.Property("screenPixelDensity").Value.Value<int>()),
                    ScreenSize = (ScreenSize)configuration.Property("screenSize").Value.Value<int>(),
                    SmallestWidth = configuration.Property("smallestScreenWidthDp").Value.Value<int>(),
                    TouchScreenType = (TouchScreenType)configuration.Property("touchscreenType").Value.Value<int>(),
                    UIMode = (UIMode)configuration.Property("uiMode").Value.Value<int>()
                };
            }
            catch (Exception ex)
            {
                // The message adds the inner exception's text, and the original exception is kept
                // as the inner exception.
                throw new AndroidResourcesException(string.Format("An error occurred while reading the device configuration: {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Maps a raw dpi value to the nearest bucket at or above it. For example, 200 returns
        /// HDpi, 400 returns XXHdpi, and zero or negative values return LDpi.
        /// </summary>
        private static ScreenPixelDensity EstimateScreenPixelDensity(int pixelDensity)
        {
            if (pixelDensity <= 120)
            {
                return ScreenPixelDensity.LDpi;
            }
            else if (pixelDensity <= 160)
            {
                return ScreenPixelDensity.MDpi;
            }
            else if (pixelDensity <= 240)
            {
                return ScreenPixelDensity.HDpi;
            }
            else if (pixelDensity == 312)
            {
                // Only exactly 312 gives TVDpi. Because this test comes before the 320 threshold,
                // other values from 241 to 320, such as 300, give XHDpi.
                return ScreenPixelDensity.TVDpi;
            }
            else if (pixelDensity <= 320)
            {
                return ScreenPixelDensity.XHDpi;
            }
            else if (pixelDensity <= 480)
            {
                return ScreenPixelDensity.XXHdpi;
            }
            else
            {
                // Any value above 480, such as 640, gives XXXHdpi.
                return ScreenPixelDensity.XXXHdpi;
            }
        }
    }
}
