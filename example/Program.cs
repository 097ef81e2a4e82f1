// Stands for the game and for BepInEx, the host that loads the plug-in: a level built in code, the plug-in added as
// BepInEx adds it, and one frame of 0.1 s per command-line argument (keys joined with '+', or '-' for none).
using System;
using System.Linq;
using PeakSnorriCam;
using UnityEngine;
using UnityEngine.InputSystem;

public static class Game
{
    public static Camera MainCamera;
    public static Canvas Hud;

    public static void Main(string[] args)
    {
        BuildLevel();
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        for (int i = 0; i < args.Length; i++) Console.WriteLine(Frame(i + 1, args[i]));
    }

    /// <summary>The local player turned to face +X, a second player 5 m away, the main camera, the HUD and a wall.</summary>
    public static void BuildLevel()
    {
        Engine.Clear();
        var head = Player("Jugador", new Vector3(0f, 0f, 0f));
        Player("OtroJugador", new Vector3(0f, 0f, 5f));
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        MainCamera = camera.AddComponent<Camera>();
        MainCamera.fieldOfView = 70f;
        camera.AddComponent<GameCamera>().Head = head;
        Hud = new GameObject("HUD").AddComponent<Canvas>();
        var wall = new GameObject("Pared");
        wall.transform.position = new Vector3(2f, 1f, 0f);
        wall.AddComponent<BoxCollider>().size = new Vector3(0.2f, 4f, 4f);
    }

    /// <summary>A player with a humanoid Animator, a visible body and a shadow-only renderer; returns its head.</summary>
    private static Transform Player(string name, Vector3 position)
    {
        var player = new GameObject(name);
        player.transform.position = position;
        player.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
        player.AddComponent<Animator>();
        Child(player, "Chest", 1.3f);
        var body = Child(player, "Cuerpo", 0f).AddComponent<SkinnedMeshRenderer>();
        body.sharedMesh = new Mesh { name = "CuerpoMesh" };
        body.sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "Piel" } };
        Child(player, "Sombra", 0f).AddComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
        return Child(player, "Head", 1.6f).transform;
    }

    private static GameObject Child(GameObject parent, string name, float height)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = new Vector3(0f, height, 0f);
        return child;
    }

    /// <summary>Presses the frame's keys, runs the frame and tells where the main camera is.</summary>
    public static string Frame(int number, string keys)
    {
        Keyboard.current.Press(keys == "-" ? new Key[0] : keys.Split('+').Select(Enum.Parse<Key>));
        Engine.RunFrame(0.1f);
        var view = MainCamera.transform;
        return $"{number} {keys}: position {view.position} rotation {view.eulerAngles.ToString("F0")} " +
               $"fov {MainCamera.fieldOfView} HUD {(Hud.enabled ? "shown" : "hidden")}";
    }

    /// <summary>The game's own camera: at the player's head, looking where the player faces, 10 degrees down.</summary>
    private class GameCamera : MonoBehaviour
    {
        public Transform Head;

        private void Update()
        {
            transform.position = Head.position;
            transform.rotation = Head.rotation * Quaternion.Euler(10f, 0f, 0f);
        }
    }
}
