/*
 * Translates the runtime's SpecialKey values into Android key codes for the automation layer. A
 * static constructor fills a single dictionary the first time the class is used. GetKeyCode reads
 * from that dictionary and falls back to KeycodeUnknown for any key the table lacks. The only
 * shared state is the dictionary itself. The runtime finishes the static constructor before the
 * first lookup or Mappings access can run, so callers need no setup call.
 */
using Dalrilor.Runtime;
using System;
using System.Collections.Generic;

namespace Dalrilor.Automation.Android
{
    /// <summary>
    /// The class is static, so one table is shared by every caller in the process rather than built
    /// per device or session.
    /// </summary>
    internal static class KeyCodeMapper
    {
        /// <summary>
        /// Each key may be added only once. A duplicate Add throws here, and the type then fails to
        /// initialize.
        /// </summary>
        static KeyCodeMapper()
        {
            // Default enum equality is the dictionary key, so each SpecialKey value can own at
            // most one entry, while several keys may share the same key code.
            Mappings = new Dictionary<SpecialKey, Common.Android.KeyCode>();
            // Null and Cancel map explicitly to KeycodeUnknown, the same result as an unmapped
            // key.
            Mappings.Add(SpecialKey.Null, Common.Android.KeyCode.KeycodeUnknown);
            Mappings.Add(SpecialKey.Cancel, Common.Android.KeyCode.KeycodeUnknown);
            Mappings.Add(SpecialKey.Help, Common.Android.KeyCode.KeycodeHelp);
            Mappings.Add(SpecialKey.Backspace, Common.Android.KeyCode.KeycodeDel);
            Mappings.Add(SpecialKey.Tab, Common.Android.KeyCode.KeycodeTab);
            Mappings.Add(SpecialKey.Clear, Common.Android.KeyCode.KeycodeClear);
            // Return and Enter both give KeycodeEnter, so a key code cannot be mapped back to a
            // single SpecialKey.
            Mappings.Add(SpecialKey.Return, Common.Android.KeyCode.KeycodeEnter);
            Mappings.Add(SpecialKey.Enter, Common.Android.KeyCode.KeycodeEnter);
            // Generic modifiers map to the left-hand keys; the right-hand Alt and Shift are listed
            // separately at the end.
            Mappings.Add(SpecialKey.Shift, Common.Android.KeyCode.KeycodeShiftLeft);
            Mappings.Add(SpecialKey.Control, Common.Android.KeyCode.KeycodeCtrlLeft);
            Mappings.Add(SpecialKey.Alt, Common.Android.KeyCode.KeycodeAltLeft);
            // Pause is sent as the media pause key code, not as a keyboard pause key.
            Mappings.Add(SpecialKey.Pause, Common.Android.KeyCode.KeycodeMediaPause);
            Mappings.Add(SpecialKey.Escape, Common.Android.KeyCode.KeycodeEscape);
            Mappings.Add(SpecialKey.Space, Common.Android.KeyCode.KeycodeSpace);
            Mappings.Add(SpecialKey.PageUp, Common.Android.KeyCode.KeycodePageUp);
            Mappings.Add(SpecialKey.PageDown, Common.Android.KeyCode.KeycodePageDown);
            // End and Home move the cursor; they do not press the device's Home button.
            Mappings.Add(SpecialKey.End, Common.Android.KeyCode.KeycodeMoveEnd);
            Mappings.Add(SpecialKey.Home, Common.Android.KeyCode.KeycodeMoveHome);
            // Arrow keys are sent as directional-pad codes.
            Mappings.Add(SpecialKey.LeftArrow, Common.Android.KeyCode.KeycodeDpadLeft);
            Mappings.Add(SpecialKey.UpArrow, Common.Android.KeyCode.KeycodeDpadUp);
            Mappings.Add(SpecialKey.RightArrow, Common.Android.KeyCode.KeycodeDpadRight);
            Mappings.Add(SpecialKey.DownArrow, Common.Android.KeyCode.KeycodeDpadDown);
            Mappings.Add(SpecialKey.Insert, Common.Android.KeyCode.KeycodeInsert);
            // Delete is forward delete, while Backspace maps to KeycodeDel.
            Mappings.Add(SpecialKey.Delete, Common.Android.KeyCode.KeycodeForwardDel);
            Mappings.Add(SpecialKey.Semicolon, Common.Android.KeyCode.KeycodeSemicolon);
            Mappings.Add(SpecialKey.Equal, Common.Android.KeyCode.KeycodeEquals);

            // The numeric-keypad digits and operators map to keypad codes, so Numpad5, for
            // example, stays distinct from a main-row digit code.
            Mappings.Add(SpecialKey.Numpad0, Common.Android.KeyCode.KeycodeNumpad0);
            Mappings.Add(SpecialKey.Numpad1, Common.Android.KeyCode.KeycodeNumpad1);
            Mappings.Add(SpecialKey.Numpad2, Common.Android.KeyCode.KeycodeNumpad2);
            Mappings.Add(SpecialKey.Numpad3, Common.Android.KeyCode.KeycodeNumpad3);
            Mappings.Add(SpecialKey.Numpad4, Common.Android.KeyCode.KeycodeNumpad4);
            Mappings.Add(SpecialKey.Numpad5, Common.Android.KeyCode.KeycodeNumpad5);
            Mappings.Add(SpecialKey.Numpad6, Common.Android.KeyCode.KeycodeNumpad6);
            Mappings.Add(SpecialKey.Numpad7, Common.Android.KeyCode.KeycodeNumpad7);
            Mappings.Add(SpecialKey.Numpad8, Common.Android.KeyCode.KeycodeNumpad8);
            Mappings.Add(SpecialKey.Numpad9, Common.Android.KeyCode.KeycodeNumpad9);
            Mappings.Add(SpecialKey.Multiply, Common.Android.KeyCode.KeycodeNumpadMultiply);
            Mappings.Add(SpecialKey.Add, Common.Android.KeyCode.KeycodeNumpadAdd);
            // Separator becomes the keypad comma and Decimal the keypad dot, which keeps both on
            // the keypad side like the operators around them.
            Mappings.Add(SpecialKey.Separator, Common.Android.KeyCode.KeycodeNumpadComma);
            Mappings.Add(SpecialKey.Substract, Common.Android.KeyCode.KeycodeNumpadSubtract);
            Mappings.Add(SpecialKey.Decimal, Common.Android.KeyCode.KeycodeNumpadDot);
            Mappings.Add(SpecialKey.Divide, Common.Android.KeyCode.KeycodeNumpadDivide);

            Mappings.Add(SpecialKey.F1, Common.Android.KeyCode.KeycodeF1);
            Mappings.Add(SpecialKey.F2, Common.Android.KeyCode.KeycodeF2);
            Mappings.Add(SpecialKey.F3, Common.Android.KeyCode.KeycodeF3);
            Mappings.Add(SpecialKey.F4, Common.Android.KeyCode.KeycodeF4);
            Mappings.Add(SpecialKey.F5, Common.Android.KeyCode.KeycodeF5);
            Mappings.Add(SpecialKey.F6, Common.Android.KeyCode.KeycodeF6);
            Mappings.Add(SpecialKey.F7, Common.Android.KeyCode.KeycodeF7);
            Mappings.Add(SpecialKey.F8, Common.Android.KeyCode.KeycodeF8);
            Mappings.Add(SpecialKey.F9, Common.Android.KeyCode.KeycodeF9);
            Mappings.Add(SpecialKey.F10, Common.Android.KeyCode.KeycodeF10);
            Mappings.Add(SpecialKey.F11, Common.Android.KeyCode.KeycodeF11);
            Mappings.Add(SpecialKey.F12, Common.Android.KeyCode.KeycodeF12);
            // Command is the only entry for a meta modifier and uses the left meta key; no
            // right-hand meta is listed.
            Mappings.Add(SpecialKey.Command, Common.Android.KeyCode.KeycodeMetaLeft);

            // BrowserBack maps to the Android Back key.
            Mappings.Add(SpecialKey.Back, Common.Android.KeyCode.KeycodeBack);
            Mappings.Add(SpecialKey.Menu, Common.Android.KeyCode.KeycodeMenu);
            Mappings.Add(SpecialKey.Search, Common.Android.KeyCode.KeycodeSearch);
            Mappings.Add(SpecialKey.Sym, Common.Android.KeyCode.KeycodeSym);
            Mappings.Add(SpecialKey.AltRight, Common.Android.KeyCode.KeycodeAltRight);
            Mappings.Add(SpecialKey.ShiftRight, Common.Android.KeyCode.KeycodeShiftRight);
        }

        /// <summary>
        /// The property has no setter, but any caller can still change the dictionary it returns.
        /// GetKeyCode reads whatever entries the dictionary holds at the moment of the call.
        /// </summary>
        public static Dictionary<SpecialKey, Dalrilor.Common.Android.KeyCode> Mappings { get; }

        /// <summary>
        /// Never throws for an unmapped key; it returns KeycodeUnknown instead.
        /// </summary>
        public static Dalrilor.Common.Android.KeyCode GetKeyCode(SpecialKey specialKey)
        {
            // Presence is checked before indexing because the dictionary indexer would throw
            // KeyNotFoundException for a missing key. For example, Tab is present and returns
            // KeycodeTab.
            if (Mappings.ContainsKey(specialKey))
            {
                return Mappings[specialKey];
            }

            // This line is reached for any SpecialKey without an entry, including an integer cast
            // to the enum that names no declared member.
            return Common.Android.KeyCode.KeycodeUnknown;
        }
    }
}
