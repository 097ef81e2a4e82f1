/*
 * Runs the plug-in in the example game and checks the camera, HUD, settings file and log that
 * result. Each test sets or deletes the settings file and routes Console into its own
 * StringWriter, since the stub logger writes there. It then runs Game.Main with one key string per
 * frame, and Frames adds more frames to that game. The tests share the file and Console, relying
 * on xUnit not running one class's tests in parallel.
 */
using System.IO;
using System.Linq;
using PeakSnorriCam;
using UnityEngine;
using Xunit;

/// <summary>The plug-in as BepInEx loads it into the example's level; one frame of 0.1 s per key string.</summary>
public class PluginTests
{
    /// <summary>
    /// This is where the stub BaseUnityPlugin puts the file: BepInEx/config/&lt;GUID&gt;.cfg under
    /// the working folder.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine("BepInEx", "config", "com.peakmods.snorricam.cfg");
    private readonly StringWriter _log = new StringWriter();

    private static Transform View => Game.MainCamera.transform;

    /// <summary>The game starts with this settings file (none when null) and runs these frames.</summary>
    private void Start(string config, params string[] frames)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        // With no file, every Bind writes its default, and File.Delete does nothing when the file
        // is missing.
        if (config == null) File.Delete(ConfigPath);
        else File.WriteAllText(ConfigPath, config);
        System.Console.SetOut(_log);
        Game.Main(frames);
    }

    private static void Frames(params string[] frames)
    {
        foreach (var keys in frames) Game.Frame(0, keys);
    }

    private static void AssertNear(float x, float y, float z, Vector3 actual) =>
        Assert.True(Vector3.Distance(new Vector3(x, y, z), actual) < 0.01f, $"expected ({x}, {y}, {z}), got {actual}");

    private static Vector3 Look => View.rotation * new Vector3(0f, 0f, 1f);

    [Fact]
    public void LoadWritesTheDefaultsThenReadsTheEditedFile()
    {
        Start(null);
        // Keeps only key = value lines, so section headers and the # comment lines that Save
        // writes drop out.
        var written = File.ReadAllLines(ConfigPath).Where(l => !l.StartsWith("#") && l.Contains(" = ")).ToArray();
        Assert.Equal(18, written.Length);
        Assert.Contains("ActivarSnorriCam = F8", written);
        Assert.Contains("FOV = 85", written);

        // Keys not in this file keep their defaults, and Suavizado = 2 is clamped to its maximum,
        // 0.95.
        Start("[1. Teclas]\nActivarSnorriCam = F9\n[2. Rig]\nSuavizado = 2\nDistanciaCara = 2.5\n");
        Assert.Equal(KeyCode.F9, Plugin.ToggleKey.Value);
        Assert.Equal(0.95f, Plugin.PositionSmoothing.Value);
        Assert.Equal(2.5f, Plugin.FaceDistance.Value);
        // F9 shows twice because the swing key defaults to F9 and the toggle was moved onto it.
        Assert.Contains("PeakSnorriCam 1.0.0 cargado. F9 = SnorriCam, F9 = girar, F7 = HUD.", _log.ToString());
    }

    [Fact]
    public void ToggleKeyPutsTheCameraAtTheFaceShotAndGivesItBack()
    {
        Start(null, "F8");
        // 1.6 m in front of the head of the player, who faces +X, looking back at the face.
        AssertNear(1.6f, 1.6f, 0f, View.position);
        AssertNear(-1f, 0f, 0f, Look);
        Assert.Equal(85f, Game.MainCamera.fieldOfView);

        Frames("F8");
        AssertNear(0f, 1.6f, 0f, View.position);
        Assert.Equal(70f, Game.MainCamera.fieldOfView);
    }

    [Fact]
    public void SwingKeyOpensTheArmToItsSideTurnsBackAndEndsAtThePov()
    {
        Start(null, "F8", "F9", "-", "-");
        // Half way: the arm is 0.15 m out to the player's right, which is -Z.
        AssertNear(0.95f, 1.775f, -0.15f, View.position);
        Frames("F9");
        // A second F9 mid-way sends the camera back toward the face shot, so x rises from 0.95 to
        // 1.167.
        AssertNear(1.167f, 1.717f, -0.13f, View.position);

        // The swing ends at the POV, 0.3 m ahead of the head at (0, 1.6, 0) and 0.35 m above it,
        // and the look is (cos 10°, −sin 10°, 0).
        Frames("F9", "-", "-", "-", "-", "-");
        AssertNear(0.3f, 1.95f, 0f, View.position);
        // Where the player looks, with the game camera's 10 degrees down.
        AssertNear(0.985f, -0.174f, 0f, Look);
    }

    [Fact]
    public void RigSettingsMoveTheCamera()
    {
        // The Chest anchor drops the face shot to y 1.3, and FOV 0 leaves the game's 70.
        Start("[2. Rig]\nPuntoDeAnclaje = Chest\nDesplazamientoLateral = 0.5\nPOVSigueLaMirada = false\nSuavizado = 0.75\n" +
              "[3. Giro]\nDuracionGiro = 0\n[4. Imagen]\nFOV = 0\n", "F8");
        AssertNear(1.6f, 1.3f, -0.5f, View.position);
        Assert.Equal(70f, Game.MainCamera.fieldOfView);

        // At once at the POV, level, but smoothed: a quarter of the way from the face shot.
        Frames("F9");
        // Smoothing 0.75 covers a quarter of the gap per frame: 1.6 + 0.25 × (0.3 − 1.6) = 1.275,
        // and 1.3 + 0.25 × 0.35 = 1.3875.
        AssertNear(1.275f, 1.3875f, -0.5f, View.position);
        AssertNear(1f, 0f, 0f, Look);
    }

    [Fact]
    public void WallNearerThanTheFaceShotPullsTheCameraIn()
    {
        // Without the wall the shot would sit at x = 3, so the camera stops 0.1 m short of the
        // wall.
        Start("[2. Rig]\nDistanciaCara = 3\n", "F8");
        // The wall's near face is at x = 1.9.
        AssertNear(1.8f, 1.6f, 0f, View.position);
    }

    [Fact]
    public void HudKeyHidesAndShowsTheHud()
    {
        Start(null, "F7");
        Assert.False(Game.Hud.enabled);
        Frames("F7");
        Assert.True(Game.Hud.enabled);
    }

    [Fact]
    public void HudHiddenWhileActiveComesBackUnlessTheKeyHidIt()
    {
        Start("[4. Imagen]\nOcultarHUDAlActivar = true\n", "F8");
        Assert.False(Game.Hud.enabled);
        Frames("F8");
        Assert.True(Game.Hud.enabled);
        // F7 hides the HUD first, so the toggle on and off that follows leaves it hidden.
        Frames("F7", "F8", "F8");
        Assert.False(Game.Hud.enabled);
    }

    [Fact]
    public void DiagnosticKeyWritesTheLocalPlayersReport()
    {
        Start(null, "F6");
        var log = _log.ToString();
        Assert.Contains("Personaje: Jugador | ancla: Head | cabeza: Head", log);
        Assert.Contains("[SkinnedMeshRenderer] Cuerpo", log);
        Assert.Contains("[MeshRenderer] Sombra", log);
    }

    [Fact]
    public void WithNoCharacterToggleWarnsAndLeavesTheCamera()
    {
        Start(null);
        // Renaming each Head bone defeats the stub Animator's lookup by name, so no character is
        // found.
        foreach (var animator in Object.FindObjectsOfType<Animator>())
            animator.GetBoneTransform(HumanBodyBones.Head).name = "Cabeza";
        Frames("F8");
        Assert.Contains("No se encontró el personaje local", _log.ToString());
        AssertNear(0f, 1.6f, 0f, View.position);
        Assert.Equal(70f, Game.MainCamera.fieldOfView);
    }

    [Fact]
    public void RenamedKeysWorkAndAKeyTheNewSystemLacksWarnsOnce()
    {
        // The Return binding fires on the Enter frame, as Enter is the Input System's name for
        // that key.
        Start("[1. Teclas]\nActivarSnorriCam = Return\nGirarCamara = Mouse0\n", "Enter", "-", "-");
        AssertNear(1.6f, 1.6f, 0f, View.position);
        // There are three frames but one warning, because the missing key is reported only once.
        Assert.Single(_log.ToString().Split('\n'), l => l.Contains("La tecla Mouse0 no existe"));
    }
}
