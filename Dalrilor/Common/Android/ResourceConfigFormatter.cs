using System.Collections.Generic;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// The qualifiers with which Android resource directory names (such as <c>values-land-v21</c>)
    /// write the values of a <see cref="ResourceConfig"/>. A value that has no qualifier (such as
    /// <c>Any</c>) is not listed.
    /// </summary>
    internal static class ResourceConfigFormatter
    {
        /// <summary>
        /// Gets the qualifiers of the layout directions.
        /// </summary>
        public static Dictionary<LayoutDirection, string> LayoutDirections { get; } = new Dictionary<LayoutDirection, string>()
        {
            { LayoutDirection.LeftToRight, "ldltr" },
            { LayoutDirection.RightToLeft, "ldrtl" },
        };

        /// <summary>
        /// Gets the qualifiers of the screen sizes.
        /// </summary>
        public static Dictionary<ScreenSize, string> ScreenSizes { get; } = new Dictionary<ScreenSize, string>()
        {
            { ScreenSize.Small, "small" },
            { ScreenSize.Normal, "normal" },
            { ScreenSize.Large, "large" },
            { ScreenSize.ExtraLarge, "xlarge" },
        };

        /// <summary>
        /// Gets the qualifiers of the screen aspects.
        /// </summary>
        public static Dictionary<ScreenAspect, string> ScreenAspects { get; } = new Dictionary<ScreenAspect, string>()
        {
            { ScreenAspect.Long, "long" },
            { ScreenAspect.NotLong, "notlong" },
        };

        /// <summary>
        /// Gets the qualifiers of round and not round screens.
        /// </summary>
        public static Dictionary<RoundScreen, string> RoundScreens { get; } = new Dictionary<RoundScreen, string>()
        {
            { RoundScreen.Round, "round" },
            { RoundScreen.NotRound, "notround" },
        };

        /// <summary>
        /// Gets the qualifiers of the screen orientations.
        /// </summary>
        public static Dictionary<ScreenOrientation, string> ScreenOrientations { get; } = new Dictionary<ScreenOrientation, string>()
        {
            { ScreenOrientation.Portrait, "port" },
            { ScreenOrientation.Landscape, "land" },
            { ScreenOrientation.Square, "square" },
        };

        /// <summary>
        /// Gets the qualifiers of the UI modes. The normal mode has none.
        /// </summary>
        public static Dictionary<UIMode, string> UiModes { get; } = new Dictionary<UIMode, string>()
        {
            { UIMode.Car, "car" },
            { UIMode.Desk, "desk" },
            { UIMode.Television, "television" },
            { UIMode.Appliance, "appliance" },
            { UIMode.Watch, "watch" },
        };

        /// <summary>
        /// Gets the qualifiers of the night modes.
        /// </summary>
        public static Dictionary<NightMode, string> NightModes { get; } = new Dictionary<NightMode, string>()
        {
            { NightMode.Night, "night" },
            { NightMode.NotNight, "notnight" },
        };

        /// <summary>
        /// Gets the qualifiers of the screen pixel densities.
        /// </summary>
        public static Dictionary<ScreenPixelDensity, string> ScreenPixelDensities { get; } = new Dictionary<ScreenPixelDensity, string>()
        {
            { ScreenPixelDensity.LDpi, "ldpi" },
            { ScreenPixelDensity.MDpi, "mdpi" },
            { ScreenPixelDensity.HDpi, "hdpi" },
            { ScreenPixelDensity.XHDpi, "xhdpi" },
            { ScreenPixelDensity.XXHdpi, "xxhdpi" },
            { ScreenPixelDensity.XXXHdpi, "xxxhdpi" },
            { ScreenPixelDensity.NoDpi, "nodpi" },
            { ScreenPixelDensity.TVDpi, "tvdpi" },
        };

        /// <summary>
        /// Gets the qualifiers of the touch screen types.
        /// </summary>
        public static Dictionary<TouchScreenType, string> TouchScreenTypes { get; } = new Dictionary<TouchScreenType, string>()
        {
            { TouchScreenType.NoTouch, "notouch" },
            { TouchScreenType.Stylus, "stylus" },
            { TouchScreenType.Finger, "finger" },
        };

        /// <summary>
        /// Gets the qualifiers of the keyboard availabilities.
        /// </summary>
        public static Dictionary<KeyboardAvailability, string> KeyboardAvailabilities { get; } = new Dictionary<KeyboardAvailability, string>()
        {
            { KeyboardAvailability.KeysExposed, "keysexposed" },
            { KeyboardAvailability.KeysHidden, "keyshidden" },
            { KeyboardAvailability.KeysSoft, "keyssoft" },
        };

        /// <summary>
        /// Gets the qualifiers of the primary text input methods.
        /// </summary>
        public static Dictionary<PrimaryTextInputMethod, string> PrimaryTextInputMethods { get; } = new Dictionary<PrimaryTextInputMethod, string>()
        {
            { PrimaryTextInputMethod.NoKeys, "nokeys" },
            { PrimaryTextInputMethod.Qwerty, "qwerty" },
            { PrimaryTextInputMethod._12key, "12key" },
        };

        /// <summary>
        /// Gets the qualifiers of the navigation key availabilities.
        /// </summary>
        public static Dictionary<NavigationKeyAvailability, string> NavigationKeyAvailabilities { get; } = new Dictionary<NavigationKeyAvailability, string>()
        {
            { NavigationKeyAvailability.NavExposed, "navexposed" },
            { NavigationKeyAvailability.NavHidden, "navhidden" },
        };

        /// <summary>
        /// Gets the qualifiers of the primary non-touch navigation methods.
        /// </summary>
        public static Dictionary<NonTouchNavigationMethod, string> NonTouchNavigationMethods { get; } = new Dictionary<NonTouchNavigationMethod, string>()
        {
            { NonTouchNavigationMethod.NoNav, "nonav" },
            { NonTouchNavigationMethod.DPad, "dpad" },
            { NonTouchNavigationMethod.Trackball, "trackball" },
            { NonTouchNavigationMethod.Wheel, "wheel" },
        };
    }
}
