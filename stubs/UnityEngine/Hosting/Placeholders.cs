// Blank placeholders for missing art: a serialized field of an engine type still null when its
// object awakes gets a blank object of that type, named after the field, under the object.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Hosting
{
    /// <summary>
    /// Fill runs once per MonoBehaviour and walks its declared instance fields up to MonoBehaviour,
    /// taking the public or SerializeField ones that are not hidden, hold null and have a type from
    /// the engine's own assembly. Create maps an abstract type through the table or gives up. It
    /// makes a child GameObject for components and GameObjects and a bare instance for other types,
    /// so Object, Component, Behaviour and MonoBehaviour fields stay null.
    /// </summary>
    internal static class Placeholders
    {
        private static readonly Dictionary<string, string> concrete = new Dictionary<string, string>
        {
            { "UnityEngine.Collider", "UnityEngine.BoxCollider" },
            { "UnityEngine.Renderer", "UnityEngine.MeshRenderer" },
            { "UnityEngine.Texture", "UnityEngine.Texture2D" },
            { "UnityEngine.UI.Graphic", "UnityEngine.UI.Image" },
            { "UnityEngine.UI.MaskableGraphic", "UnityEngine.UI.Image" },
            { "UnityEngine.UI.Selectable", "UnityEngine.UI.Button" },
        };

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        internal static IEnumerable<FieldInfo> Fields(Type type, Type stopAt)
        {
            for (Type t = type; t != null && t != stopAt && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return f;
                }
            }
        }

        internal static void Fill(Component owner)
        {
            if (!(owner is MonoBehaviour) || owner.filled)
            {
                return;
            }
            owner.filled = true;
            foreach (FieldInfo f in Fields(owner.GetType(), typeof(MonoBehaviour)))
            {
                if (!IsSerialized(f) || f.IsDefined(typeof(HideInInspector), true) || !typeof(Object).IsAssignableFrom(f.FieldType))
                {
                    continue;
                }
                if (f.FieldType.Assembly != typeof(Object).Assembly || !ReferenceEquals(f.GetValue(owner), null))
                {
                    continue;
                }
                Object blank = Create(f.FieldType, f.Name, owner.transform);
                if (!ReferenceEquals(blank, null))
                {
                    f.SetValue(owner, blank);
                }
            }
        }

        private static Object Create(Type type, string name, Transform parent)
        {
            if (type.IsAbstract)
            {
                string target;
                type = concrete.TryGetValue(type.FullName, out target) ? type.Assembly.GetType(target) : null;
                if (type == null)
                {
                    return null;
                }
            }
            if (type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
            {
                return null;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(name);
                go.transform.SetParent(parent, false);
                if (type == typeof(GameObject))
                {
                    return go;
                }
                return go.AddComponent(type);
            }
            Object asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }
}
