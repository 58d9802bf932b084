// Stand-in for the AndroidXml library (AndroidXml.Res): the configuration a type chunk's values
// apply to (ResTable_config) and its qualifier enums, with only the members this project reads.
namespace AndroidXml.Res
{
    /// <summary>
    /// Android's configuration constants also define ACONFIGURATION_ORIENTATION_SQUARE (3),
    /// ACONFIGURATION_TOUCHSCREEN_STYLUS (2), ACONFIGURATION_DENSITY_ANY (0xFFFE) and
    /// ACONFIGURATION_UI_MODE_TYPE_NORMAL (1), which these stub enums lack. Such a value from a
    /// type chunk still casts, but it has no name, so ToString gives its number, for example "1"
    /// for a normal UI mode type.
    /// </summary>
    public enum ConfigOrientation : byte
    {
        ACONFIGURATION_ORIENTATION_ANY = 0,
        ACONFIGURATION_ORIENTATION_PORT = 1,
        ACONFIGURATION_ORIENTATION_LAND = 2,
    }

    public enum ConfigTouchscreen : byte
    {
        ACONFIGURATION_TOUCHSCREEN_ANY = 0,
        ACONFIGURATION_TOUCHSCREEN_NOTOUCH = 1,
        ACONFIGURATION_TOUCHSCREEN_FINGER = 3,
    }

    public enum ConfigDensity : ushort
    {
        ACONFIGURATION_DENSITY_DEFAULT = 0,
        ACONFIGURATION_DENSITY_LOW = 120,
        ACONFIGURATION_DENSITY_MEDIUM = 160,
        ACONFIGURATION_DENSITY_TV = 213,
        ACONFIGURATION_DENSITY_HIGH = 240,
        ACONFIGURATION_DENSITY_XHIGH = 320,
        ACONFIGURATION_DENSITY_XXHIGH = 480,
        ACONFIGURATION_DENSITY_XXXHIGH = 640,
        ACONFIGURATION_DENSITY_NONE = 0xFFFF,
    }

    public enum ConfigKeyboard : byte
    {
        ACONFIGURATION_KEYBOARD_ANY = 0,
        ACONFIGURATION_KEYBOARD_NOKEYS = 1,
        ACONFIGURATION_KEYBOARD_QWERTY = 2,
        ACONFIGURATION_KEYBOARD_12KEY = 3,
    }

    public enum ConfigNavigation : byte
    {
        ACONFIGURATION_NAVIGATION_ANY = 0,
        ACONFIGURATION_NAVIGATION_NONAV = 1,
        ACONFIGURATION_NAVIGATION_DPAD = 2,
        ACONFIGURATION_NAVIGATION_TRACKBALL = 3,
        ACONFIGURATION_NAVIGATION_WHEEL = 4,
    }

    public enum ConfigKeysHidden : byte
    {
        ACONFIGURATION_KEYSHIDDEN_ANY = 0,
        ACONFIGURATION_KEYSHIDDEN_NO = 1,
        ACONFIGURATION_KEYSHIDDEN_YES = 2,
        ACONFIGURATION_KEYSHIDDEN_SOFT = 3,
    }

    public enum ConfigNavHidden : byte
    {
        ACONFIGURATION_NAVHIDDEN_ANY = 0,
        ACONFIGURATION_NAVHIDDEN_NO = 1,
        ACONFIGURATION_NAVHIDDEN_YES = 2,
    }

    public enum ConfigScreenSize : byte
    {
        ACONFIGURATION_SCREENSIZE_ANY = 0,
        ACONFIGURATION_SCREENSIZE_SMALL = 1,
        ACONFIGURATION_SCREENSIZE_NORMAL = 2,
        ACONFIGURATION_SCREENSIZE_LARGE = 3,
        ACONFIGURATION_SCREENSIZE_XLARGE = 4,
    }

    public enum ConfigScreenLong : byte
    {
        ACONFIGURATION_SCREENLONG_ANY = 0,
        ACONFIGURATION_SCREENLONG_NO = 1,
        ACONFIGURATION_SCREENLONG_YES = 2,
    }

    public enum ConfigScreenLayoutDirection : byte
    {
        ACONFIGURATION_LAYOUTDIR_ANY = 0,
        ACONFIGURATION_LAYOUTDIR_LTR = 1,
        ACONFIGURATION_LAYOUTDIR_RTL = 2,
    }

    public enum ConfigUIModeType : byte
    {
        ACONFIGURATION_UI_MODE_TYPE_ANY = 0,
        ACONFIGURATION_UI_MODE_TYPE_DESK = 2,
        ACONFIGURATION_UI_MODE_TYPE_CAR = 3,
        ACONFIGURATION_UI_MODE_TYPE_TELEVISION = 4,
    }

    public enum ConfigUIModeNight : byte
    {
        ACONFIGURATION_UI_MODE_NIGHT_ANY = 0,
        ACONFIGURATION_UI_MODE_NIGHT_NO = 1,
        ACONFIGURATION_UI_MODE_NIGHT_YES = 2,
    }

    /// <summary>
    /// The configuration (qualifiers such as locale, density or screen size) that the values of a
    /// type chunk apply to. Fields a shorter, older configuration lacks stay zero (any).
    /// </summary>
    public class ResTable_config
    {
        public uint Size { get; set; }

        public ushort IMSI_MCC { get; set; }

        public ushort IMSI_MNC { get; set; }

        public char[] LocaleLanguage { get; set; }

        public char[] LocaleCountry { get; set; }

        public ConfigOrientation ScreenTypeOrientation { get; set; }

        public ConfigTouchscreen ScreenTypeTouchscreen { get; set; }

        public ConfigDensity ScreenTypeDensity { get; set; }

        public ConfigKeyboard InputKeyboard { get; set; }

        public ConfigNavigation InputNavigation { get; set; }

        public ConfigKeysHidden InputKeysHidden { get; set; }

        public ConfigNavHidden InputNavHidden { get; set; }

        public ushort VersionSdk { get; set; }

        public ConfigScreenSize ScreenConfigScreenSize { get; set; }

        public ConfigScreenLong ScreenConfigScreenLong { get; set; }

        public ConfigScreenLayoutDirection ScreenConfigLayoutDirection { get; set; }

        public ConfigUIModeType ScreenConfigUIModeType { get; set; }

        public ConfigUIModeNight ScreenConfigUIModeNight { get; set; }

        public ushort ScreenConfigSmallestScreenWidthDp { get; set; }

        public ushort ScreenSizeDpWidth { get; set; }

        public ushort ScreenSizeDpHeight { get; set; }

        /// <summary>
        /// Decodes a configuration from its bytes, the leading size field included.
        /// </summary>
        internal static ResTable_config Parse(byte[] data)
        {
            byte U8(int offset) => offset < data.Length ? data[offset] : (byte)0;
            ushort U16(int offset) => (ushort)(U8(offset) | (U8(offset + 1) << 8));

            return new ResTable_config
            {
                Size = (uint)data.Length,
                IMSI_MCC = U16(4),
                IMSI_MNC = U16(6),
                LocaleLanguage = Locale(U8(8), U8(9), 'a'),
                LocaleCountry = Locale(U8(10), U8(11), '0'),
                ScreenTypeOrientation = (ConfigOrientation)U8(12),
                ScreenTypeTouchscreen = (ConfigTouchscreen)U8(13),
                ScreenTypeDensity = (ConfigDensity)U16(14),
                InputKeyboard = (ConfigKeyboard)U8(16),
                InputNavigation = (ConfigNavigation)U8(17),
                InputKeysHidden = (ConfigKeysHidden)(U8(18) & 0x03),
                InputNavHidden = (ConfigNavHidden)((U8(18) >> 2) & 0x03),
                VersionSdk = U16(24),
                ScreenConfigScreenSize = (ConfigScreenSize)(U8(28) & 0x0F),
                ScreenConfigScreenLong = (ConfigScreenLong)((U8(28) >> 4) & 0x03),
                ScreenConfigLayoutDirection = (ConfigScreenLayoutDirection)((U8(28) >> 6) & 0x03),
                ScreenConfigUIModeType = (ConfigUIModeType)(U8(29) & 0x0F),
                ScreenConfigUIModeNight = (ConfigUIModeNight)((U8(29) >> 4) & 0x03),
                ScreenConfigSmallestScreenWidthDp = U16(30),
                ScreenSizeDpWidth = U16(32),
                ScreenSizeDpHeight = U16(34),
            };
        }

        /// <summary>
        /// Decodes a 2-byte language or region code. When the top bit of the first byte is set,
        /// the two bytes pack three 5-bit letters offset from <paramref name="first"/>.
        /// </summary>
        private static char[] Locale(byte b0, byte b1, char first)
        {
            if ((b0 & 0x80) == 0)
            {
                return new[] { (char)b0, (char)b1 };
            }

            return new[]
            {
                (char)(first + (b1 & 0x1F)),
                (char)(first + (((b1 & 0xE0) >> 5) | ((b0 & 0x03) << 3))),
                (char)(first + ((b0 & 0x7C) >> 2)),
            };
        }
    }
}
