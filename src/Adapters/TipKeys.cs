/*
 * Keeps the two reveal keys from the settings and, on each Read, reports which of them is held.
 * Left and right modifier keys count as the same key.
 */
using InfoPack.Core;
using UnityEngine;

namespace InfoPack.Adapters
{
    // The two keys from the settings. The setting can change at any moment, so Use replaces them
    // and Read always tests the current ones.
    internal sealed class TipKeys
    {
        private KeyCode _detail;
        private KeyCode _where;

        public TipKeys(KeyCode detail, KeyCode where) { Use(detail, where); }

        public void Use(KeyCode detail, KeyCode where)
        {
            _detail = detail;
            _where = where;
        }

        /// <summary>
        /// A fresh sample on every call, with nothing remembered between reads; a key set to
        /// KeyCode.None is never held, so it reveals nothing.
        /// </summary>
        public HeldKeys Read() => new HeldKeys(IsHeld(_detail), IsHeld(_where));

        public static string Display(KeyCode key) => KeyNames.Display(key.ToString());

        // Input.GetKey tests one physical key, but the same key on the other side of the keyboard
        // counts as held too, like typing a capital letter with either shift.
        private static bool IsHeld(KeyCode key) =>
            key != KeyCode.None && (Input.GetKey(key) || Input.GetKey(OtherSide(key)));

        /// <summary>
        /// Keys other than the six modifiers map to themselves and are simply tested twice.
        /// </summary>
        private static KeyCode OtherSide(KeyCode key) => key switch
        {
            KeyCode.LeftShift => KeyCode.RightShift,
            KeyCode.RightShift => KeyCode.LeftShift,
            KeyCode.LeftControl => KeyCode.RightControl,
            KeyCode.RightControl => KeyCode.LeftControl,
            KeyCode.LeftAlt => KeyCode.RightAlt,
            KeyCode.RightAlt => KeyCode.LeftAlt,
            _ => key
        };
    }
}
