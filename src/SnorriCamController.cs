using System.Collections.Generic;
using UnityEngine;

namespace PeakSnorriCam
{
    /// <summary>
    /// Lleva la cámara principal con el rig SnorriCam: lee las teclas y los
    /// ajustes que Plugin ha enlazado.
    /// </summary>
    internal class SnorriCamController : MonoBehaviour
    {
        private bool _active;
        private Camera _cam;
        private Transform _anchor;
        private float _savedFov;
        private float _swing;        // 0 = plano de la cara, 1 = POV
        private float _swingTarget;
        private Vector3 _lastPosition;
        private bool _snap;          // la primera posición no se suaviza
        private bool _hudHidden;
        private bool _hudHiddenByKey;
        private readonly List<Canvas> _hiddenCanvases = new List<Canvas>();

        private void Update()
        {
            if (KeyInput.GetKeyDown(Plugin.ToggleKey.Value)) Toggle();
            // Apagado, la tecla de giro no hace nada; a mitad de giro vuelve desde donde está.
            if (_active && KeyInput.GetKeyDown(Plugin.SwingKey.Value)) _swingTarget = 1f - _swingTarget;
            if (KeyInput.GetKeyDown(Plugin.HudKey.Value))
            {
                _hudHiddenByKey = !_hudHidden;
                SetHud(!_hudHidden);
            }
            if (KeyInput.GetKeyDown(Plugin.DiagnosticKey.Value))
            {
                var character = FindCharacter(out var anchor, out var head);
                if (character != null) Diagnostics.Dump(character, _cam, anchor, head);
            }
        }

        private void Toggle()
        {
            if (_active)
            {
                // La cámara del juego la recupera en su propio Update.
                _active = false;
                if (_cam != null) _cam.fieldOfView = _savedFov;
                if (Plugin.HideHudWhileActive.Value && !_hudHiddenByKey) SetHud(false);
                Plugin.Log.LogInfo("SnorriCam desactivada.");
                return;
            }
            if (FindCharacter(out _anchor, out _) == null) return;
            _active = true;
            _savedFov = _cam.fieldOfView;
            _swing = _swingTarget = 0f;
            _snap = true;
            if (Plugin.HideHudWhileActive.Value) SetHud(true);
            Plugin.Log.LogInfo("SnorriCam activada.");
        }

        /// <summary>
        /// El personaje local es el Animator con hueso Head cuya cabeza está más
        /// cerca de la cámara principal.
        /// </summary>
        private Animator FindCharacter(out Transform anchor, out Transform head)
        {
            anchor = head = null;
            _cam = Camera.main;
            if (_cam == null)
            {
                Plugin.Log.LogWarning("No hay cámara principal; la SnorriCam no puede funcionar.");
                return null;
            }
            Animator character = null;
            float nearest = float.MaxValue;
            foreach (var animator in FindObjectsOfType<Animator>())
            {
                var bone = animator.GetBoneTransform(HumanBodyBones.Head);
                if (bone == null) continue;
                float distance = Vector3.Distance(bone.position, _cam.transform.position);
                if (distance >= nearest) continue;
                nearest = distance;
                character = animator;
                head = bone;
            }
            if (character == null)
            {
                Plugin.Log.LogWarning("No se encontró el personaje local (ningún Animator con cabeza).");
                return null;
            }
            anchor = Plugin.Anchor.Value == AnchorBone.Chest ? character.GetBoneTransform(HumanBodyBones.Chest) : head;
            return character;
        }

        private void LateUpdate()
        {
            if (!_active || _cam == null || _anchor == null) return;

            float duration = Plugin.SwingDuration.Value;
            _swing = duration > 0f ? Mathf.MoveTowards(_swing, _swingTarget, Time.deltaTime / duration) : _swingTarget;
            float side = Plugin.SwingDirection.Value == SwingSide.Right ? 1f : -1f;
            // El pitch de la cámara del juego, leído antes de moverla.
            float pitch = Plugin.PovFollowsLookPitch.Value ? Mathf.DeltaAngle(0f, _cam.transform.eulerAngles.x) : 0f;

            // Todo en el marco del ancla: la «mochila» rígida sobre el cuerpo.
            var origin = _anchor.position;
            var rotation = _anchor.rotation;
            var face = new Vector3(Plugin.SideOffset.Value, Plugin.FaceHeight.Value, Plugin.FaceDistance.Value);
            var pov = new Vector3(Plugin.SideOffset.Value, Plugin.PovHeight.Value, Plugin.PovDistance.Value);
            // El brazo se abre hacia un lado, así nunca atraviesa al personaje.
            var target = origin + rotation * Vector3.Lerp(face, pov, _swing)
                + _anchor.right * (side * Plugin.SwingArc.Value * Mathf.Sin(Mathf.PI * _swing));

            if (Plugin.AvoidClipping.Value)
            {
                var toCamera = target - origin;
                if (Physics.Raycast(origin, toCamera, out var hit, toCamera.magnitude))
                    target = hit.point - toCamera.normalized * 0.1f;
            }

            _lastPosition = _snap ? target : Vector3.Lerp(target, _lastPosition, Plugin.PositionSmoothing.Value);
            _snap = false;
            _cam.transform.position = _lastPosition;
            _cam.transform.rotation = rotation * Quaternion.Euler(pitch * _swing, 180f + side * 180f * _swing, 0f);
            if (Plugin.FieldOfView.Value > 0f) _cam.fieldOfView = Plugin.FieldOfView.Value;
        }

        /// <summary>
        /// Oculta cada Canvas activo y recuerda cuáles eran, para volver a
        /// mostrar exactamente esos.
        /// </summary>
        private void SetHud(bool hidden)
        {
            if (hidden == _hudHidden) return;
            _hudHidden = hidden;
            if (hidden)
            {
                foreach (var canvas in FindObjectsOfType<Canvas>())
                {
                    if (!canvas.enabled) continue;
                    canvas.enabled = false;
                    _hiddenCanvases.Add(canvas);
                }
            }
            else
            {
                foreach (var canvas in _hiddenCanvases)
                    if (canvas != null) canvas.enabled = true;
                _hiddenCanvases.Clear();
            }
        }
    }
}
