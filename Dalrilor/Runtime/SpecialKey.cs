/*
 * Enumerates special keys as 16-bit values, and because the numbering has gaps it cannot be
 * treated as a contiguous range.
 */
namespace Dalrilor.Runtime
{
    public enum SpecialKey : short
    {
        Null = 0,
        Cancel = 1,
        Help = 2,
        Backspace = 3,
        Tab = 4,
        Clear = 5,
        Return = 6,
        Enter = 7,
        Shift = 8,
        Control = 9,
        Alt = 10,
        Pause = 11,
        Escape = 12,
        Space = 13,
        PageUp = 14,
        PageDown = 15,
        End = 16,
        Home = 17,
        LeftArrow = 18,
        UpArrow = 19,
        RightArrow = 20,
        DownArrow = 21,
        Insert = 22,
        Delete = 23,
        Semicolon = 24,
        Equal = 25,
        Numpad0 = 26,
        Numpad1 = 27,
        Numpad2 = 28,
        Numpad3 = 29,
        Numpad4 = 30,
        Numpad5 = 31,
        Numpad6 = 32,
        Numpad7 = 33,
        Numpad8 = 34,
        Numpad9 = 35,
        Multiply = 36,
        Add = 37,
        Separator = 38,
        Substract = 39,
        Decimal = 40,
        Divide = 41,
        /// <summary>
        /// Values 42 through 48 are unassigned, so F1 starts at 49 and F12 ends at 60.
        /// </summary>
        F1 = 49,
        F2 = 50,
        F3 = 51,
        F4 = 52,
        F5 = 53,
        F6 = 54,
        F7 = 55,
        F8 = 56,
        F9 = 57,
        F10 = 58,
        F11 = 59,
        F12 = 60,
        Command = 61,
        /// <summary>
        /// Values 62 and 63 are unassigned before this member.
        /// </summary>
        ZenkakuHankaku = 64,
        /// <summary>
        /// The remaining members start at 256, which is beyond the range of a byte, and the short
        /// backing type holds them without overflow.
        /// </summary>
        Back = 256,
        Menu = 258,
        Search = 259,
        Sym = 260,
        AltRight = 261,
        ShiftRight = 262,
    }
}
