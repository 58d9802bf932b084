namespace Dalrilor.Common.Android
{
    /// <summary>
    /// Android key codes, with the values of Android's <c>KeyEvent</c> constants.
    /// </summary>
    public enum KeyCode
    {
        /// <summary>
        /// An unknown key.
        /// </summary>
        KEYCODE_UNKNOWN = 0,

        /// <summary>
        /// The back key.
        /// </summary>
        KEYCODE_BACK = 4,

        /// <summary>
        /// The same as <see cref="KEYCODE_BACK"/>.
        /// </summary>
        AndroidBack = KEYCODE_BACK,
    }
}
