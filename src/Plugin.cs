using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace PeakSnorriCam
{
    /// <summary>
    /// Cómo se “ancla” el rig al personaje.
    /// Chest = al pecho (el SnorriCam clásico: la «mochila» rígida). Head = a la cabeza.
    /// </summary>
    public enum AnchorBone { Chest, Head }

    /// <summary>
    /// El giro nunca va hacia delante: siempre es un brazo hacia un lado
    /// (como en Bad Boys: Ride or Die), así no te corta la vista del personaje.
    /// </summary>
    public enum SwingSide { Right, Left }

    /// <summary>
    /// BepInEx names the config file after the GUID, so changing the GUID leaves saved settings
    /// behind.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.peakmods.snorricam";
        public const string PluginName = "PeakSnorriCam";
        public const string PluginVersion = "1.0.0";

        internal static ManualLogSource Log;

        // ---- Teclas ----
        internal static ConfigEntry<KeyCode> ToggleKey;   // activa / desactiva
        internal static ConfigEntry<KeyCode> SwingKey;    // gira entre cara y POV
        internal static ConfigEntry<KeyCode> HudKey;      // oculta la interfaz
        internal static ConfigEntry<KeyCode> DiagnosticKey; // vuelca info del personaje

        // ---- Rig ----
        internal static ConfigEntry<AnchorBone> Anchor;
        internal static ConfigEntry<float> FaceDistance;   // m detrás del pecho
        internal static ConfigEntry<float> FaceHeight;     // m de altura extra
        internal static ConfigEntry<float> PovDistance;    // m por delante del pecho
        internal static ConfigEntry<float> PovHeight;      // m de altura (~ojos)
        internal static ConfigEntry<float> SideOffset;     // lateral en metros
        internal static ConfigEntry<bool> PovFollowsLookPitch; // POV sigue al ratón arriba/abajo
        internal static ConfigEntry<float> PositionSmoothing;

        // ---- Giro ----
        internal static ConfigEntry<float> SwingDuration;  // segundos
        internal static ConfigEntry<SwingSide> SwingDirection;
        internal static ConfigEntry<float> SwingArc;       // metros que se abre el brazo

        // ---- Imagen ----
        internal static ConfigEntry<float> FieldOfView;    // 0 = usa el del juego
        internal static ConfigEntry<bool> AvoidClipping;   // no atravesar paredes escalando
        internal static ConfigEntry<bool> HideHudWhileActive;

        /// <summary>
        /// Every entry is bound before the controller is added, because the controller reads these
        /// statics from its own startup.
        /// </summary>
        private void Awake()
        {
            Log = Logger;

            // The numeric section prefixes keep the sections in this order in the config file.
            // Defaults apply only when an entry is missing from the file.
            ToggleKey = Config.Bind("1. Teclas", "ActivarSnorriCam", KeyCode.F8,
                "Activa / desactiva el plano SnorriCam.");
            SwingKey = Config.Bind("1. Teclas", "GirarCamara", KeyCode.F9,
                "Gira la cámara entre el plano de la cara y el punto de vista (estilo Bad Boys: Ride or Die).");
            HudKey = Config.Bind("1. Teclas", "OcultarHUD", KeyCode.F7,
                "Oculta / muestra la interfaz para grabar limpio.");
            DiagnosticKey = Config.Bind("1. Teclas", "Diagnostico", KeyCode.F6,
                "Escribe en el log cómo está montado tu personaje (para depurar el mod).");

            // The default is Head, even though the description calls Chest the classic choice.
            Anchor = Config.Bind("2. Rig", "PuntoDeAnclaje", AnchorBone.Head,
                "Hueso del personaje al que va 'atado' el rig: Chest (pecho, el clásico) o Head (cabeza).");

            FaceDistance = Config.Bind("2. Rig", "DistanciaCara", 1.6f,
                "Metros entre el pecho y la cámara en el plano de la cara.");
            FaceHeight = Config.Bind("2. Rig", "AlturaCara", 0f,
                "Altura extra de la cámara (metros) en el plano de la cara.");
            PovDistance = Config.Bind("2. Rig", "DistanciaPOV", 0.3f,
                "Metros por delante del pecho en el plano de punto de vista.");
            PovHeight = Config.Bind("2. Rig", "AlturaPOV", 0.35f,
                "Altura extra (metros) en el plano de punto de vista.");
            SideOffset = Config.Bind("2. Rig", "DesplazamientoLateral", 0f,
                "Desplaza el brazo del rig a un lado (metros, negativo = izquierda).");
            PovFollowsLookPitch = Config.Bind("2. Rig", "POVSigueLaMirada", true,
                "En POV la cámara sube y baja con el ratón. Si es false, queda fija al cuerpo.");
            // This is the only bounded setting: BepInEx clamps values to the 0 to 0.95 range.
            PositionSmoothing = Config.Bind("2. Rig", "Suavizado", 0f,
                new ConfigDescription("0 = rig rígido (temblor real del cuerpo). Valores altos = más estable.",
                    new AcceptableValueRange<float>(0f, 0.95f)));

            SwingDuration = Config.Bind("3. Giro", "DuracionGiro", 0.6f,
                "Segundos que tarda el giro entre cara y POV.");
            SwingDirection = Config.Bind("3. Giro", "SentidoGiro", SwingSide.Right,
                "Hacia qué lado gira la cámara.");
            SwingArc = Config.Bind("3. Giro", "ArcoGiro", 0.15f,
                "Cuánto se abre el brazo hacia el lado durante el giro (metros).");

            // 0 keeps the game's own field of view instead of overriding it.
            FieldOfView = Config.Bind("4. Imagen", "FOV", 85f,
                "Campo de visión durante el plano. 0 = el del juego. Recomendado: 70-90.");
            AvoidClipping = Config.Bind("4. Imagen", "EvitarAtravesarParedes", true,
                "Acerca la cámara si hay una pared o roca entre el pecho y la cámara (útil al escalar).");
            HideHudWhileActive = Config.Bind("4. Imagen", "OcultarHUDAlActivar", false,
                "Oculta la interfaz automáticamente mientras la SnorriCam está activa.");

            // GameObject persistente que lleva el controlador.
            var go = new GameObject(PluginName);
            // The controller survives scene changes, so it is created only once.
            DontDestroyOnLoad(go);
            // The object is hidden from the hierarchy and excluded from scene saving.
            go.hideFlags = HideFlags.HideAndDontSave;
            // This is added last, so Log and every entry are already set when the controller's
            // Awake runs.
            go.AddComponent<SnorriCamController>();

            // This logs the values actually loaded from the file, which may differ from the
            // defaults.
            Log.LogInfo($"{PluginName} {PluginVersion} cargado. {ToggleKey.Value} = SnorriCam, {SwingKey.Value} = girar, {HudKey.Value} = HUD.");
        }
    }
}
