// Instantiate: clones a GameObject hierarchy with its components' serialized fields, pointing every
// reference to an object inside the original hierarchy at its clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Hosting
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject result = null;
            Engine.Build(() =>
            {
                List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
                result = CloneObject(sourceRoot, map, pairs);
                result.name = sourceRoot.name + "(Clone)";
                foreach (KeyValuePair<Component, Component> p in pairs)
                {
                    CopyFields(p.Key, p.Value, map);
                }
                Transform t = result.transform;
                if (position.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (parent != null)
                {
                    t.SetParent(parent, worldSpace);
                }
                else if (!sourceRoot.isAsset && sourceRoot.transform.parent != null)
                {
                    t.position = sourceRoot.transform.position;
                    t.rotation = sourceRoot.transform.rotation;
                }
            });
            return original is GameObject ? result : map[original];
        }

        private static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = new GameObject(src.name);
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst.activeSelfFlag = src.activeSelfFlag;
            map[src] = dst;
            if (src.transform is RectTransform)
            {
                dst.SwapTransform(new RectTransform());
            }
            map[src.transform] = dst.transform;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            pairs.Add(new KeyValuePair<Component, Component>(src.transform, dst.transform));
            foreach (Component c in src.components.ToArray())
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.enabledState = c.enabledState;
                dst.Attach(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
                Engine.ComponentAdded(copy);
            }
            foreach (Transform child in src.transform.children.ToArray())
            {
                if (child.gameObject.destroyed)
                {
                    continue;
                }
                GameObject childCopy = CloneObject(child.gameObject, map, pairs);
                childCopy.transform.SetParent(dst.transform, false);
            }
            return dst;
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            bool engineType = src.GetType().Assembly == typeof(Object).Assembly;
            Type stopAt = src is MonoBehaviour ? typeof(MonoBehaviour) : src is Behaviour ? typeof(Behaviour) : src is RectTransform ? typeof(Transform) : typeof(Component);
            if (src is Transform && !(src is RectTransform))
            {
                return;
            }
            foreach (FieldInfo f in Placeholders.Fields(src.GetType(), stopAt))
            {
                if (f.IsStatic || f.IsLiteral)
                {
                    continue;
                }
                if (!engineType && (!Placeholders.IsSerialized(f) || !Serializable(f.FieldType)))
                {
                    continue;
                }
                f.SetValue(dst, Copy(f.GetValue(src), map, engineType, 0));
            }
        }

        private static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType)
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Assembly == typeof(Object).Assembly);
        }

        private static object Copy(object value, Dictionary<Object, Object> map, bool engineType, int depth)
        {
            // Past ten nested levels the source value is returned unchanged, so the clone shares
            // that object with the original, whereas Unity stops serializing at its depth limit.
            if (value == null || depth > 10)
            {
                return value;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate)
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Copy(array.GetValue(i), map, engineType, depth + 1), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    copy.Add(Copy(item, map, engineType, depth + 1));
                }
                return copy;
            }
            if (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = t.IsValueType ? value : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                // Every instance field is copied, private ones included, unless it is marked
                // NonSerialized; Unity copies only public fields and fields marked SerializeField
                // in nested serializable types.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsNotSerialized)
                    {
                        continue;
                    }
                    f.SetValue(copy, Copy(f.GetValue(value), map, engineType, depth + 1));
                }
                return copy;
            }
            return value;
        }
    }
}
