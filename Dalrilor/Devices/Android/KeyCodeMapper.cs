/*
 * Builds a fixed table that maps VNC KeySym values to Android KeyCode values, and answers lookups
 * against it through GetKeyCode. The static constructor fills the table once, before the class is
 * first used, and nothing here rebuilds or clears it. The table is many-to-one: different KeySyms
 * can share one KeyCode, as both letter cases and the keypad digits do, but each KeySym may appear
 * only once. Any KeySym without an entry becomes KEYCODE_UNKNOWN rather than an error, so callers
 * always get a value back.
 */
using Dalrilor.Common.Android;
using RemoteViewing.Vnc;
using System.Collections.Generic;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Translates Key press events from a remote VNC connection to
    /// Android <see cref="KeyCode"/>s.
    /// </summary>
    internal static class KeyCodeMapper
    {
        /// <summary>
        /// Runs once per application domain before Mappings or GetKeyCode is first reached. Every
        /// entry goes through Dictionary.Add, which throws on a repeated key. Inside a static
        /// constructor that exception surfaces as a TypeInitializationException and leaves the
        /// whole class unusable, so a new line must not repeat a KeySym already listed.
        /// </summary>
        static KeyCodeMapper()
        {
            // The table must exist before the first Add below. The property has no setter, so this
            // constructor is the only place it can be assigned.
            Mappings = new Dictionary<KeySym, KeyCode>();

            // The two Super keys give a desktop keyboard the Android Home and Back navigation
            // keys, which have no direct key of their own on that keyboard.
            Mappings.Add(KeySym.Super_L, KeyCode.KEYCODE_HOME); // super left
            Mappings.Add(KeySym.Super_R, KeyCode.KEYCODE_BACK); // super right

            // 0x0061..0X007A	Latin Small Letter A..Z	a..z
            // A..Z 00041..0005A
            Mappings.Add(KeySym.Number0, KeyCode.KEYCODE_0); // 0
            // The top-row digits map one-to-one onto the Android digit codes. The keypad digits
            // further down reuse the same codes.
            Mappings.Add(KeySym.Number1, KeyCode.KEYCODE_1); // 1
            Mappings.Add(KeySym.Number2, KeyCode.KEYCODE_2); // 2
            Mappings.Add(KeySym.Number3, KeyCode.KEYCODE_3); // 3
            Mappings.Add(KeySym.Number4, KeyCode.KEYCODE_4); // 4
            Mappings.Add(KeySym.Number5, KeyCode.KEYCODE_5); // 5
            Mappings.Add(KeySym.Number6, KeyCode.KEYCODE_6); // 6
            Mappings.Add(KeySym.Number7, KeyCode.KEYCODE_7); // 7
            Mappings.Add(KeySym.Number8, KeyCode.KEYCODE_8); // 8
            Mappings.Add(KeySym.Number9, KeyCode.KEYCODE_9); // 9

            Mappings.Add(KeySym.Up, KeyCode.KEYCODE_DPAD_UP); // Up
            Mappings.Add(KeySym.Down, KeyCode.KEYCODE_DPAD_DOWN); // Down
            Mappings.Add(KeySym.Left, KeyCode.KEYCODE_DPAD_LEFT); // Left
            Mappings.Add(KeySym.Right, KeyCode.KEYCODE_DPAD_RIGHT); // Right

            // Lower-case letters map to the Android letter codes. The capital letters below map to
            // the same codes, so for example both KeySym.q and KeySym.Q give KEYCODE_Q and the
            // KeyCode alone does not carry the letter case.
            Mappings.Add(KeySym.a, KeyCode.KEYCODE_A); // a
            Mappings.Add(KeySym.b, KeyCode.KEYCODE_B); // b
            Mappings.Add(KeySym.c, KeyCode.KEYCODE_C); // c
            Mappings.Add(KeySym.d, KeyCode.KEYCODE_D); // d
            Mappings.Add(KeySym.e, KeyCode.KEYCODE_E); // e
            Mappings.Add(KeySym.f, KeyCode.KEYCODE_F); // f
            Mappings.Add(KeySym.g, KeyCode.KEYCODE_G); // g
            Mappings.Add(KeySym.h, KeyCode.KEYCODE_H); // h
            Mappings.Add(KeySym.i, KeyCode.KEYCODE_I); // i
            Mappings.Add(KeySym.j, KeyCode.KEYCODE_J); // j
            Mappings.Add(KeySym.k, KeyCode.KEYCODE_K); // k
            Mappings.Add(KeySym.l, KeyCode.KEYCODE_L); // l
            Mappings.Add(KeySym.m, KeyCode.KEYCODE_M); // m
            Mappings.Add(KeySym.n, KeyCode.KEYCODE_N); // n
            Mappings.Add(KeySym.o, KeyCode.KEYCODE_O); // o
            Mappings.Add(KeySym.p, KeyCode.KEYCODE_P); // p
            Mappings.Add(KeySym.q, KeyCode.KEYCODE_Q); // q
            Mappings.Add(KeySym.r, KeyCode.KEYCODE_R); // r
            Mappings.Add(KeySym.s, KeyCode.KEYCODE_S); // s
            Mappings.Add(KeySym.t, KeyCode.KEYCODE_T); // t
            Mappings.Add(KeySym.u, KeyCode.KEYCODE_U); // u
            Mappings.Add(KeySym.v, KeyCode.KEYCODE_V); // v
            Mappings.Add(KeySym.w, KeyCode.KEYCODE_W); // w
            Mappings.Add(KeySym.x, KeyCode.KEYCODE_X); // x
            Mappings.Add(KeySym.y, KeyCode.KEYCODE_Y); // y
            Mappings.Add(KeySym.z, KeyCode.KEYCODE_Z); // z

            // 0x0041..0X005A	Latin Capital LetterA..Z	A..Z
            Mappings.Add(KeySym.A, KeyCode.KEYCODE_A); // A
            // Capital letters reuse the KeyCode values already used for the lower-case letters.
            // Adding them is legal because only the KeySym keys must be unique, not the values.
            Mappings.Add(KeySym.B, KeyCode.KEYCODE_B); // B
            Mappings.Add(KeySym.C, KeyCode.KEYCODE_C); // C
            Mappings.Add(KeySym.D, KeyCode.KEYCODE_D); // D
            Mappings.Add(KeySym.E, KeyCode.KEYCODE_E); // E
            Mappings.Add(KeySym.F, KeyCode.KEYCODE_F); // F
            Mappings.Add(KeySym.G, KeyCode.KEYCODE_G); // G
            Mappings.Add(KeySym.H, KeyCode.KEYCODE_H); // H
            Mappings.Add(KeySym.I, KeyCode.KEYCODE_I); // I
            Mappings.Add(KeySym.J, KeyCode.KEYCODE_J); // J
            Mappings.Add(KeySym.K, KeyCode.KEYCODE_K); // K
            Mappings.Add(KeySym.L, KeyCode.KEYCODE_L); // L
            Mappings.Add(KeySym.M, KeyCode.KEYCODE_M); // M
            Mappings.Add(KeySym.N, KeyCode.KEYCODE_N); // N
            Mappings.Add(KeySym.O, KeyCode.KEYCODE_O); // O
            Mappings.Add(KeySym.P, KeyCode.KEYCODE_P); // P
            Mappings.Add(KeySym.Q, KeyCode.KEYCODE_Q); // Q
            Mappings.Add(KeySym.R, KeyCode.KEYCODE_R); // R
            Mappings.Add(KeySym.S, KeyCode.KEYCODE_S); // S
            Mappings.Add(KeySym.T, KeyCode.KEYCODE_T); // T
            Mappings.Add(KeySym.U, KeyCode.KEYCODE_U); // U
            Mappings.Add(KeySym.V, KeyCode.KEYCODE_V); // V
            Mappings.Add(KeySym.W, KeyCode.KEYCODE_W); // W
            Mappings.Add(KeySym.X, KeyCode.KEYCODE_X); // X
            Mappings.Add(KeySym.Y, KeyCode.KEYCODE_Y); // Y
            Mappings.Add(KeySym.Z, KeyCode.KEYCODE_Z); // Z

            // Punctuation and modifier keys map to their same-named Android codes. Left and right
            // modifiers are kept apart, for example ShiftLeft and ShiftRight.
            Mappings.Add(KeySym.Comma, KeyCode.KEYCODE_COMMA); // ,
            Mappings.Add(KeySym.Period, KeyCode.KEYCODE_PERIOD); // .

            Mappings.Add(KeySym.AltCommand, KeyCode.KEYCODE_ALT_LEFT); // alt left
            Mappings.Add(KeySym.AltRight, KeyCode.KEYCODE_ALT_RIGHT); // alt right
            Mappings.Add(KeySym.ShiftLeft, KeyCode.KEYCODE_SHIFT_LEFT); // shift left
            Mappings.Add(KeySym.ShiftRight, KeyCode.KEYCODE_SHIFT_RIGHT); // shift right

            Mappings.Add(KeySym.Tab, KeyCode.KEYCODE_TAB); // tab
            Mappings.Add(KeySym.Space, KeyCode.KEYCODE_SPACE); // space
            Mappings.Add(KeySym.Return, KeyCode.KEYCODE_ENTER); // enter
            // BackSpace goes to KEYCODE_DEL, which deletes backwards. The Delete key further down
            // goes to KEYCODE_FORWARD_DEL instead.
            Mappings.Add(KeySym.BackSpace, KeyCode.KEYCODE_DEL); // backspace (prfr)

            Mappings.Add(KeySym.grave, KeyCode.KEYCODE_GRAVE); // `
            Mappings.Add(KeySym.minus, KeyCode.KEYCODE_MINUS); // -
            Mappings.Add(KeySym.equal, KeyCode.KEYCODE_EQUALS); // =
            Mappings.Add(KeySym.bracketleft, KeyCode.KEYCODE_LEFT_BRACKET); // [
            Mappings.Add(KeySym.bracketright, KeyCode.KEYCODE_RIGHT_BRACKET); // ]
            Mappings.Add(KeySym.backslash, KeyCode.KEYCODE_BACKSLASH); // "\\"
            Mappings.Add(KeySym.semicolon, KeyCode.KEYCODE_SEMICOLON); // ;
            Mappings.Add(KeySym.apostrophe, KeyCode.KEYCODE_APOSTROPHE); // '
            Mappings.Add(KeySym.slash, KeyCode.KEYCODE_SLASH); // /
            Mappings.Add(KeySym.at, KeyCode.KEYCODE_AT); // @
            Mappings.Add(KeySym.plus, KeyCode.KEYCODE_PLUS); // +
            Mappings.Add(KeySym.Menu, KeyCode.KEYCODE_MENU); // Menu
            // The scroll KeySyms are the ones that reach the Android page-up and page-down codes.
            Mappings.Add(KeySym.ScrollUp, KeyCode.KEYCODE_PAGE_UP); // Page Up: PgUp (prfr)
            Mappings.Add(KeySym.ScrollDown, KeyCode.KEYCODE_PAGE_DOWN); // Page Down: PgDn (prfr)
            Mappings.Add(KeySym.Escape, KeyCode.KEYCODE_ESCAPE); // Esc: Esc (prfr)
            Mappings.Add(KeySym.Delete, KeyCode.KEYCODE_FORWARD_DEL); // delete
            Mappings.Add(KeySym.Control_L, KeyCode.KEYCODE_CTRL_LEFT); // Control (left): Ctrl (prfr)
            Mappings.Add(KeySym.Control_R, KeyCode.KEYCODE_CTRL_RIGHT); // Control (right): Ctrl (alt)
            Mappings.Add(KeySym.Meta_L, KeyCode.KEYCODE_META_LEFT); // Meta (left)
            Mappings.Add(KeySym.Meta_R, KeyCode.KEYCODE_META_RIGHT); // Meta (right)
            Mappings.Add(KeySym.Sys_Req, KeyCode.KEYCODE_SYSRQ); // System Request
            Mappings.Add(KeySym.Break, KeyCode.KEYCODE_BREAK); // Break
            // Home and End map to the cursor-movement codes KEYCODE_MOVE_HOME and
            // KEYCODE_MOVE_END. The Home navigation key is reached through Super_L instead.
            Mappings.Add(KeySym.Home, KeyCode.KEYCODE_MOVE_HOME); // Home: Home (prfr)
            Mappings.Add(KeySym.End, KeyCode.KEYCODE_MOVE_END); // End
            Mappings.Add(KeySym.Insert, KeyCode.KEYCODE_INSERT); // Insert: Insr (prfr)

            Mappings.Add(KeySym.F1, KeyCode.KEYCODE_F1); // F1
            Mappings.Add(KeySym.F2, KeyCode.KEYCODE_F2); // F2
            Mappings.Add(KeySym.F3, KeyCode.KEYCODE_F3); // F3
            Mappings.Add(KeySym.F4, KeyCode.KEYCODE_F4); // F4
            Mappings.Add(KeySym.F5, KeyCode.KEYCODE_F5); // F5
            Mappings.Add(KeySym.F6, KeyCode.KEYCODE_F6); // F6
            Mappings.Add(KeySym.F7, KeyCode.KEYCODE_F7); // F7
            Mappings.Add(KeySym.F8, KeyCode.KEYCODE_F8); // F8
            Mappings.Add(KeySym.F9, KeyCode.KEYCODE_F9); // F9
            Mappings.Add(KeySym.F10, KeyCode.KEYCODE_F10); // F10
            Mappings.Add(KeySym.F11, KeyCode.KEYCODE_F11); // F11
            Mappings.Add(KeySym.F12, KeyCode.KEYCODE_F12); // F12

            Mappings.Add(KeySym.Num_Lock, KeyCode.KEYCODE_NUM_LOCK); // Num_Lock: NumLock (prfr)

            // 0xFFB0..0XFFB9	KP_0..9
            Mappings.Add(KeySym.KP_0, KeyCode.KEYCODE_0); // KP_0
            // Keypad digits share the main digit codes, so a keypad 1 and a top-row 1 arrive as
            // the same KEYCODE_1. The keypad operators below keep their own NUMPAD codes.
            Mappings.Add(KeySym.KP_1, KeyCode.KEYCODE_1); // KP_1
            Mappings.Add(KeySym.KP_2, KeyCode.KEYCODE_2); // KP_2
            Mappings.Add(KeySym.KP_3, KeyCode.KEYCODE_3); // KP_3
            Mappings.Add(KeySym.KP_4, KeyCode.KEYCODE_4); // KP_4
            Mappings.Add(KeySym.KP_5, KeyCode.KEYCODE_5); // KP_5
            Mappings.Add(KeySym.KP_6, KeyCode.KEYCODE_6); // KP_6
            Mappings.Add(KeySym.KP_7, KeyCode.KEYCODE_7); // KP_7
            Mappings.Add(KeySym.KP_8, KeyCode.KEYCODE_8); // KP_8
            Mappings.Add(KeySym.KP_9, KeyCode.KEYCODE_9); // KP_9

            Mappings.Add(KeySym.KP_Divide, KeyCode.KEYCODE_NUMPAD_DIVIDE);	// KP_Divide
            Mappings.Add(KeySym.KP_Multiply, KeyCode.KEYCODE_NUMPAD_MULTIPLY);// KP_Multiply
            Mappings.Add(KeySym.KP_Subtract, KeyCode.KEYCODE_NUMPAD_SUBTRACT); // KP_Subtract
            Mappings.Add(KeySym.KP_Add, KeyCode.KEYCODE_NUMPAD_ADD); // KP_Add
            Mappings.Add(KeySym.KP_Decimal, KeyCode.KEYCODE_NUMPAD_DOT); // KP_Decimal
            Mappings.Add(KeySym.KP_Enter, KeyCode.KEYCODE_NUMPAD_ENTER); // KP_Enter
            Mappings.Add(KeySym.KP_Equal, KeyCode.KEYCODE_NUMPAD_EQUALS); // KP_Equal

            // Mode_switch is the KeySym routed to the Android app-switch key.
            Mappings.Add(KeySym.Mode_switch, KeyCode.KEYCODE_APP_SWITCH);

            // Desktop media and power KeySyms reach the Android brightness, volume, mute and power
            // keys. XF86Standby is mapped to KEYCODE_POWER.
            Mappings.Add(KeySym.XF86MonBrightnessUp, KeyCode.KEYCODE_BRIGHTNESS_UP);
            Mappings.Add(KeySym.XF86MonBrightnessDown, KeyCode.KEYCODE_BRIGHTNESS_DOWN);
            Mappings.Add(KeySym.XF86AudioLowerVolume, KeyCode.KEYCODE_VOLUME_DOWN);
            Mappings.Add(KeySym.XF86AudioMute, KeyCode.KEYCODE_MUTE);
            Mappings.Add(KeySym.XF86AudioRaiseVolume, KeyCode.KEYCODE_VOLUME_UP);
            Mappings.Add(KeySym.XF86Standby, KeyCode.KEYCODE_POWER);
        }

        /// <summary>
        /// Holds the single table filled by the static constructor. The dictionary itself stays
        /// mutable, and every caller shares this one instance.
        /// </summary>
        public static Dictionary<KeySym, KeyCode> Mappings { get; }

        /// <summary>
        /// Returns the mapped KeyCode for a KeySym, or KEYCODE_UNKNOWN when the table has no entry
        /// for it. For example, KeySym.KP_5 gives KEYCODE_5, while a KeySym that is not listed
        /// gives KEYCODE_UNKNOWN.
        /// </summary>
        public static KeyCode GetKeyCode(KeySym specialKey)
        {
            // The ContainsKey check keeps the indexer below from throwing KeyNotFoundException on
            // an unmapped key.
            if (Mappings.ContainsKey(specialKey))
            {
                return Mappings[specialKey];
            }
            else
            {
                // Unmapped keys fall through to this sentinel, so callers must check for
                // KEYCODE_UNKNOWN themselves if they need to ignore such keys.
                return KeyCode.KEYCODE_UNKNOWN;
            }
        }
    }
}
