/*
 * Builds one text report about a character and writes it to the plugin log. Dump lists the
 * camera's visible layers, the components on the character's root and every renderer under it with
 * its state, layer and materials. It then reads the character component's own fields by
 * reflection. DumpFields walks nested field objects a few levels down and prints fields that
 * IsInteresting accepts through Describe, while Path and Name give readable, null-tolerant labels.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace PeakSnorriCam
{
    /// <summary>
    /// Vuelca a consola toda la información necesaria para portar el mod a
    /// otros juegos / otros personajes: jerarquía, componentes, renderers,
    /// materiales y los campos del componente de interfaz real del juego.
    /// </summary>
    internal static class Diagnostics
    {
        /// <summary>
        /// The character must not be null, because its transform is read straight away; cam may be
        /// null, and then the camera line is left out.
        /// </summary>
        public static void Dump(Component character, Camera cam, Transform anchor, Transform head)
        {
            var sb = new StringBuilder();
            var root = character.transform;

            sb.AppendLine("===== SnorriCam DIAGNOSTICO INICIO =====");
            // With a null stop point, Path climbs to the scene root, so this gives the character's
            // full scene path.
            sb.AppendLine("Personaje: " + Path(root, null) + " | ancla: " + Name(anchor) + " | cabeza: " + Name(head));
            if (cam != null) sb.AppendLine("Camara: " + cam.name + " | capas visibles: " + MaskToNames(cam.cullingMask));

            sb.AppendLine("--- Componentes en la raiz del personaje ---");
            foreach (var c in root.GetComponents<Component>())
                if (c != null) sb.AppendLine("  " + c.GetType().FullName);

            sb.AppendLine("--- Renderers del personaje ---");
            // Passing true includes renderers on inactive objects, so hidden body parts still show
            // up in the report.
            foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null) continue;
                // The path stops below root, so a renderer at root/Body/Mesh prints as
                // "Body/Mesh".
                sb.Append("  [" + r.GetType().Name + "] " + Path(r.transform, root));
                sb.Append(" | activo=" + r.gameObject.activeInHierarchy + " enabled=" + r.enabled + " forceOff=" + r.forceRenderingOff);
                sb.Append(" sombras=" + r.shadowCastingMode + " capa=" + LayerMask.LayerToName(r.gameObject.layer) + "(" + r.gameObject.layer + ")");
                sb.Append(" renderLayer=" + r.renderingLayerMask);
                if (r is SkinnedMeshRenderer smr) sb.Append(" mesh=" + Name(smr.sharedMesh));
                sb.Append(" | materiales:");
                var mats = r.sharedMaterials;
                if (mats != null)
                    foreach (var m in mats)
                        sb.Append(" " + (m == null ? "null" : m.name + " {" + (m.shader == null ? "?" : m.shader.name) + "}"));
                sb.AppendLine();
            }

            sb.AppendLine("--- Campos del componente " + character.GetType().Name + " (renderers/materiales/objetos) ---");
            DumpFields(sb, character, "  ", 0);
            sb.AppendLine("===== SnorriCam DIAGNOSTICO FIN =====");

            // The whole report goes out in one log call, so other log lines cannot land in the
            // middle of it.
            Plugin.Log.LogInfo(sb.ToString());
            Plugin.Log.LogInfo("Diagnóstico escrito en BepInEx/LogOutput.log.");
        }

        private static void DumpFields(StringBuilder sb, object obj, string indent, int depth)
        {
            // Depths 0, 1 and 2 are printed and depth 3 returns at once, so nesting shows at most
            // three levels.
            if (obj == null || depth > 2) return;
            foreach (var f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                object value;
                try
                {
                    value = f.GetValue(obj);
                }
                catch (Exception)
                {
                    // Reading some fields can throw; such a field is skipped so one bad field does
                    // not stop the dump.
                    continue;
                }
                var type = f.FieldType;
                if (IsInteresting(type))
                {
                    sb.AppendLine(indent + f.Name + " (" + type.Name + ") = " + Describe(value));
                }
                else if (value != null && !type.IsPrimitive && !type.IsEnum && type != typeof(string)
                         && !typeof(UnityEngine.Object).IsAssignableFrom(type)
                         && !typeof(IEnumerable).IsAssignableFrom(type)
                         && type.Namespace == null)
                {
                    // Clases propias del juego anidadas: se recorren unos pocos niveles.
                    sb.AppendLine(indent + f.Name + " (" + type.Name + "):");
                    // Only non-null objects whose type has no namespace get here; Unity objects,
                    // strings, primitives, enums and collections are never walked into.
                    DumpFields(sb, value, indent + "  ", depth + 1);
                }
            }
        }

        private static bool IsInteresting(Type t)
        {
            // For an array field the element type decides, so both Renderer and Renderer[] count.
            var element = t.IsArray ? t.GetElementType() : t;
            if (element == null) return false;
            return typeof(Renderer).IsAssignableFrom(element)
                || typeof(Material).IsAssignableFrom(element)
                || typeof(GameObject).IsAssignableFrom(element)
                || typeof(Transform).IsAssignableFrom(element)
                || typeof(Mesh).IsAssignableFrom(element);
        }

        private static string Describe(object value)
        {
            if (value == null) return "null";

            if (value is Array array)
            {
                var sb = new StringBuilder("[");
                int count = 0;
                foreach (var item in array)
                {
                    // The counter goes up before the check, so the separator comes before every
                    // item after the first. On the 21st item this adds ", …" and stops, so at most
                    // 20 names are shown.
                    if (count++ > 0) sb.Append(", ");
                    if (count > 20)
                    {
                        sb.Append("…");
                        break;
                    }
                    // Array items that are not Unity objects print as "null", because the as cast
                    // gives null.
                    sb.Append(Name(item as UnityEngine.Object));
                }
                return sb.Append("]").ToString();
            }

            var unityObject = value as UnityEngine.Object;
            // Unity's overloaded equality treats a destroyed object as null even though the
            // reference is still set, so that case is labelled here.
            if (unityObject == null) return "null (destruido)";

            var mat = unityObject as Material;
            if (mat != null) return mat.name + " {" + (mat.shader == null ? "?" : mat.shader.name) + "}";

            return unityObject.name;
        }

        private static string MaskToNames(int mask)
        {
            var sb = new StringBuilder();
            // Every one of the 32 bits is tested. For mask 5 (bits 0 and 2), the names for layers
            // 0 and 2 are appended, and a layer with no name prints its number instead.
            for (int i = 0; i < 32; i++)
            {
                if ((mask & (1 << i)) == 0) continue;
                string layerName = LayerMask.LayerToName(i);
                sb.Append((string.IsNullOrEmpty(layerName) ? i.ToString() : layerName) + " ");
            }
            return sb.ToString();
        }

        private static string Path(Transform t, Transform stopAt)
        {
            if (t == null) return "null";
            string path = t.name;
            // The path is built from the bottom up: for t = Mesh under Body under Player with
            // stopAt = Player, the result is "Body/Mesh".
            for (var p = t.parent; p != null && p != stopAt; p = p.parent)
                path = p.name + "/" + path;
            return path;
        }

        private static string Name(UnityEngine.Object o)
        {
            // Unity's equality also catches destroyed objects here, so they print as "null"
            // instead of throwing when the name is read.
            return o == null ? "null" : o.name;
        }
    }
}
