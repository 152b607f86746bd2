// Stand-in for UnityEngine.Resources: answers from the prefabs that the host registered by path.
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Func<GameObject>> builders = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();

        /// <summary>Registers the code that builds the prefab stored at that path under a Resources folder.</summary>
        public static void Register(string path, Func<GameObject> builder)
        {
            builders[path] = builder;
            built.Remove(path);
        }

        public static GameObject Load(string path)
        {
            if (built.TryGetValue(path, out GameObject go) && go != null)
            {
                return go;
            }
            if (!builders.TryGetValue(path, out Func<GameObject> builder))
            {
                return null;
            }
            go = Engine.BuildAsset(builder);
            go.name = path.Substring(path.LastIndexOf('/') + 1);
            built[path] = go;
            return go;
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> found = new List<Object>();
            string prefix = path.TrimEnd('/') + "/";
            foreach (string key in new List<string>(builders.Keys))
            {
                if (!key.StartsWith(prefix, StringComparison.Ordinal) && key != path)
                {
                    continue;
                }
                GameObject go = Load(key);
                if (systemTypeInstance == typeof(GameObject))
                {
                    found.Add(go);
                }
                else if (go.GetComponent(systemTypeInstance) is Component c)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Unloads nothing and returns an operation that is already finished, while Unity frees
        /// unreferenced assets in the background.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }

        internal static void Clear()
        {
            builders.Clear();
            built.Clear();
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone
        {
            // Always true here, while Unity's AsyncOperation stays false until its work completes.
            get { return true; }
        }
    }
}
