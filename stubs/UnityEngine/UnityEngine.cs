// Stand-in for the Unity engine (UnityEngine.dll), which no registry here serves: only the members that PeakSnorriCam,
// its example and its tests call, with real vector and quaternion math in Unity's conventions (left-handed, Y up,
// Z forward). Engine is the stand-in's own, for the host: it is not Unity's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }

    public enum KeyCode { None = 0, Return = 13, F6 = 287, F7 = 288, F8 = 289, F9 = 290, Mouse0 = 323 }

    public enum HumanBodyBones { Chest = 8, Head = 10 }

    /// <summary>The stand-in's own host calls: the scene and the frame loop.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();

        /// <summary>An empty scene, as a new game starts: every object goes.</summary>
        public static void Clear() => Objects.Clear();

        /// <summary>One frame: Update on every enabled MonoBehaviour, then LateUpdate.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach (var message in new[] { "Update", "LateUpdate" })
                foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                    if (behaviour.enabled) behaviour.Send(message);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        // The game reads its keys through the new Input System only, so the legacy backend throws, as in Unity.
        public static bool GetKeyDown(KeyCode key) =>
            throw new InvalidOperationException("UnityEngine.Input is switched off: the Input System package is active.");
    }

    public class Object
    {
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        // No scene is ever loaded here, so every object already outlives the scene.
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Objects.SelectMany(o => o.Components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            Engine.Objects.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)Components[0];
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        // Nothing here deactivates an object.
        public bool activeInHierarchy => true;

        public T AddComponent<T>() where T : Component
        {
            // Only Awake is sent when a component is added, and nothing here ever sends OnEnable
            // or Start, which Unity sends to enabled behaviours.
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            Components.Add(component);
            component.Send("Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T[] GetComponents<T>() => gameObject.Components.OfType<T>().ToArray();

        /// <summary>
        /// includeInactive is ignored, and results come in scene creation order rather than Unity's
        /// own-object-first hierarchy order.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Engine.Objects.Where(o => o.transform.IsChildOf(transform)).SelectMany(o => o.Components).OfType<T>().ToArray();

        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, null);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            this.parent = parent;
            if (!worldPositionStays) return;
            position = worldPosition;
            rotation = worldRotation;
        }

        public bool IsChildOf(Transform parent) => this == parent || (this.parent != null && this.parent.IsChildOf(parent));
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
    }

    // The stand-in's avatar maps each humanoid bone to the transform under the Animator that is named after it.
    public class Animator : Behaviour
    {
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) =>
            GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == humanBoneId.ToString());
    }

    public sealed class Canvas : Behaviour { }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public uint renderingLayerMask { get; set; } = 1;
        public Material[] sharedMaterials { get; set; } = new Material[0];
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object { }

    public sealed class Shader : Object
    {
        /// <summary>
        /// This stub always returns a new shader with the given name, while Unity returns null when
        /// no shader of that name is present.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
    }

    public struct LayerMask
    {
        private static readonly string[] BuiltIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// User layers always give an empty name here, while Unity gives the name set in the
        /// project's layer settings.
        /// </summary>
        public static string LayerToName(int layer) => layer >= 0 && layer < BuiltIn.Length ? BuiltIn[layer] : "";
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
    }

    public static class Physics
    {
        /// <summary>The nearest box that the ray meets within maxDistance (slab test in the box's frame).</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            direction = direction.normalized;
            bool hit = false;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                var inverse = Quaternion.Inverse(box.transform.rotation);
                Vector3 o = inverse * (origin - box.transform.position) - box.center, d = inverse * direction;
                float near = 0f, far = maxDistance;
                for (int i = 0; i < 3; i++)
                {
                    float t1 = (-box.size[i] / 2f - o[i]) / d[i], t2 = (box.size[i] / 2f - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near > far) continue;
                maxDistance = near;
                hitInfo = new RaycastHit { point = origin + direction * near, distance = near };
                hit = true;
            }
            return hit;
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Sin(float f) => (float)Math.Sin(f);

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;

        public static float DeltaAngle(float current, float target) => ((target - current) % 360f + 540f) % 360f - 180f;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float this[int index] => index == 0 ? x : index == 1 ? y : z;
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        /// <summary>
        /// A zero vector gives NaN components here, while Unity returns the zero vector when the
        /// magnitude is near zero.
        /// </summary>
        public Vector3 normalized => this * (1f / magnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Max(0f, Math.Min(1f, t));
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public override string ToString() => ToString("F2");

        public string ToString(string format) => "(" + string.Join(", ",
            new[] { x, y, z }.Select(v => v.ToString(format, CultureInfo.InvariantCulture))) + ")";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        // Unity turns round Z first, then X, then Y.
        public static Quaternion Euler(float x, float y, float z) =>
            Turn(new Vector3(0f, 1f, 0f), y) * Turn(new Vector3(1f, 0f, 0f), x) * Turn(new Vector3(0f, 0f, 1f), z);

        private static Quaternion Turn(Vector3 axis, float degrees)
        {
            var half = degrees * Mathf.Deg2Rad / 2f;
            var v = axis * (float)Math.Sin(half);
            return new Quaternion(v.x, v.y, v.z, (float)Math.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        /// <summary>Degrees from 0 to 360, in the order of Euler.</summary>
        public Vector3 eulerAngles => new Vector3(
            Degrees(Math.Asin(Math.Max(-1f, Math.Min(1f, 2f * (w * x - y * z))))),
            Degrees(Math.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y))),
            Degrees(Math.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z))));

        private static float Degrees(double radians) => ((float)radians * Mathf.Rad2Deg + 360f) % 360f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
