// Stands in for the RemoteViewing library (RFB/VNC server), which NuGet does not serve here:
// the X11 key symbols a VNC client sends in a KeyEvent, with the names the project uses.
namespace RemoteViewing.Vnc
{
    /// <summary>
    /// X11 key symbols (values as in the X Window System protocol), as carried by RFB key events.
    /// </summary>
    public enum KeySym : uint
    {
        Space = 0x20,
        apostrophe = 0x27,
        plus = 0x2b,
        Comma = 0x2c,
        minus = 0x2d,
        Period = 0x2e,
        slash = 0x2f,
        Number0 = 0x30,
        Number1 = 0x31,
        Number2 = 0x32,
        Number3 = 0x33,
        Number4 = 0x34,
        Number5 = 0x35,
        Number6 = 0x36,
        Number7 = 0x37,
        Number8 = 0x38,
        Number9 = 0x39,
        semicolon = 0x3b,
        equal = 0x3d,
        at = 0x40,
        A = 0x41, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        bracketleft = 0x5b,
        backslash = 0x5c,
        bracketright = 0x5d,
        grave = 0x60,
        a = 0x61, b, c, d, e, f, g, h, i, j, k, l, m, n, o, p, q, r, s, t, u, v, w, x, y, z,

        BackSpace = 0xff08,
        Tab = 0xff09,
        Return = 0xff0d,
        Sys_Req = 0xff15,
        Escape = 0xff1b,
        Home = 0xff50,
        Left = 0xff51,
        Up = 0xff52,
        Right = 0xff53,
        Down = 0xff54,
        /// <summary>Prior (Page Up).</summary>
        ScrollUp = 0xff55,
        /// <summary>Next (Page Down).</summary>
        ScrollDown = 0xff56,
        End = 0xff57,
        Insert = 0xff63,
        Menu = 0xff67,
        Break = 0xff6b,
        Mode_switch = 0xff7e,
        Num_Lock = 0xff7f,
        KP_Enter = 0xff8d,
        KP_Multiply = 0xffaa,
        KP_Add = 0xffab,
        KP_Subtract = 0xffad,
        KP_Decimal = 0xffae,
        KP_Divide = 0xffaf,
        KP_0 = 0xffb0, KP_1, KP_2, KP_3, KP_4, KP_5, KP_6, KP_7, KP_8, KP_9,
        KP_Equal = 0xffbd,
        F1 = 0xffbe, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Shift_L = 0xffe1,
        Shift_R = 0xffe2,
        ShiftLeft = Shift_L,
        ShiftRight = Shift_R,
        Control_L = 0xffe3,
        Control_R = 0xffe4,
        Meta_L = 0xffe7,
        Meta_R = 0xffe8,
        /// <summary>Alt_L.</summary>
        AltCommand = 0xffe9,
        /// <summary>Alt_R.</summary>
        AltRight = 0xffea,
        Super_L = 0xffeb,
        Super_R = 0xffec,
        Delete = 0xffff,

        XF86MonBrightnessUp = 0x1008ff02,
        XF86MonBrightnessDown = 0x1008ff03,
        XF86Standby = 0x1008ff10,
        XF86AudioLowerVolume = 0x1008ff11,
        XF86AudioMute = 0x1008ff12,
        XF86AudioRaiseVolume = 0x1008ff13,
    }

    /// <summary>
    /// Helpers for <see cref="KeySym"/> values.
    /// </summary>
    public static class KeySymHelpers
    {
        /// <summary>
        /// Tells whether the key symbol is a printable ASCII character (Latin-1 key symbols equal their code).
        /// </summary>
        public static bool IsAscii(KeySym keysym)
        {
            return keysym >= KeySym.Space && (uint)keysym <= 0x7e;
        }

        /// <summary>
        /// Gives the character of a key symbol for which <see cref="IsAscii"/> holds.
        /// </summary>
        public static char ToChar(KeySym keysym)
        {
            return (char)(uint)keysym;
        }
    }
}
