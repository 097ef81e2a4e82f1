// Stand-in for Unity's Input System package (Unity.InputSystem.dll), which no registry here serves: the keyboard that
// KeyInput finds by reflection at run time. Press is the stand-in's own, with which the host presses keys.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key { None = 0, Enter = 2, F6 = 99, F7 = 100, F8 = 101, F9 = 102 }

    public class Keyboard
    {
        private readonly HashSet<Key> _pressed = new HashSet<Key>();

        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key] => new KeyControl(_pressed.Contains(key));

        /// <summary>These keys, and no others, are pressed in the next frame.</summary>
        public void Press(IEnumerable<Key> keys)
        {
            _pressed.Clear();
            _pressed.UnionWith(keys);
        }
    }

    public class KeyControl
    {
        internal KeyControl(bool pressed) { wasPressedThisFrame = pressed; }

        public bool wasPressedThisFrame { get; }
    }
}
