using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PeakSnorriCam
{
    /// <summary>
    /// Lector de teclas que no depende del fallback viejo del Input System.
    /// Si el proyecto desactiva el backend clásico, `UnityEngine.Input.GetKeyDown`
    /// lanza una excepción; entonces se usa por reflexión el paquete nuevo.
    /// </summary>
    internal static class KeyInput
    {
        private static bool _newSystemResolved;
        private static PropertyInfo _keyboardCurrent;
        private static PropertyInfo _keyboardIndexer;
        private static PropertyInfo _wasPressed;
        private static Type _keyEnum;
        /// <summary>
        /// Nombre de la tecla del nuevo sistema para cada KeyCode, resuelto una
        /// sola vez para no repetir `Enum.Parse` en cada frame.
        /// </summary>
        private static readonly Dictionary<KeyCode, object> KeyMap = new Dictionary<KeyCode, object>();

        /// <summary>
        /// KeyCode.None means unbound and is never read as pressed.
        /// </summary>
        public static bool GetKeyDown(KeyCode key)
        {
            if (key == KeyCode.None) return false;
            if (_legacyAvailable)
            {
                try
                {
                    return Input.GetKeyDown(key);
                }
                catch (InvalidOperationException)
                {
                    // After the first throw, every later call goes straight to the new system for
                    // the rest of the session.
                    _legacyAvailable = false; // El Input System no tiene el backend legacy clásico: no vuelvas a intentarlo.
                }
            }
            return NewSystemKeyDown(key);
        }

        private static bool _legacyAvailable = true;

        private static bool NewSystemKeyDown(KeyCode key)
        {
            // Reflection lets the plugin load whether or not the new input package is present.
            if (!ResolveNewSystem()) return false;
            try
            {
                var keyboard = _keyboardCurrent.GetValue(null, null);
                // current is null when no keyboard is available.
                if (keyboard == null) return false;

                if (!KeyMap.TryGetValue(key, out var k))
                {
                    k = MapKey(key);
                    // A null result is cached too, so an unmappable key logs its warning only
                    // once.
                    KeyMap[key] = k; // incluso si es null (no existe en el nuevo sistema)
                }
                if (k == null) return false;

                var control = _keyboardIndexer.GetValue(keyboard, new[] { k });
                if (control == null) return false;
                // The property is looked up on the first control and then reused for every key.
                if (_wasPressed == null)
                    _wasPressed = control.GetType().GetProperty("wasPressedThisFrame");
                return _wasPressed != null && (bool)_wasPressed.GetValue(control, null);
            }
            catch (Exception)
            {
                // Any reflection failure reads as "not pressed" and never reaches the caller.
                return false;
            }
        }

        private static bool ResolveNewSystem()
        {
            // Resolution runs only once. Later calls just report the first outcome, even after a
            // failure.
            if (_newSystemResolved) return _keyboardCurrent != null && _keyboardIndexer != null;
            _newSystemResolved = true;
            var keyboardType = Type.GetType("UnityEngine.InputSystem.Keyboard, Unity.InputSystem");
            _keyEnum = Type.GetType("UnityEngine.InputSystem.Key, Unity.InputSystem");
            if (keyboardType == null || _keyEnum == null)
            {
                Plugin.Log.LogWarning("No se encontró ningún sistema de entrada utilizable; las teclas no funcionarán.");
                return false;
            }
            _keyboardCurrent = keyboardType.GetProperty("current", BindingFlags.Public | BindingFlags.Static);
            // "Item" is the reflected name of the indexer that takes a Key.
            _keyboardIndexer = keyboardType.GetProperty("Item", new[] { _keyEnum });
            return _keyboardCurrent != null && _keyboardIndexer != null;
        }

        private static object MapKey(KeyCode key)
        {
            // Nombres que difieren entre el sistema viejo y el nuevo.
            string name = key.ToString();
            // For example, Alpha1 becomes Digit1, and Keypad5 or KeypadEnter becomes Numpad5 or
            // NumpadEnter.
            if (name.StartsWith("Alpha")) name = "Digit" + name.Substring(5);
            else if (name.StartsWith("Keypad")) name = "Numpad" + name.Substring(6);
            else if (name == "Return") name = "Enter";
            else if (name == "BackQuote") name = "Backquote";

            try
            {
                // The parse ignores case, so casing differences between the two enums do not
                // matter.
                return Enum.Parse(_keyEnum, name, true);
            }
            catch (Exception)
            {
                Plugin.Log.LogWarning("La tecla " + key + " no existe en el nuevo Input System; elige otra en la configuración.");
                return null;
            }
        }
    }
}
