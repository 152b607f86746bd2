// The engine's part of the stand-in: the live scene objects, Awake/OnEnable/Start/Update/LateUpdate
// in the frame loop, coroutine resumption, deferred Destroy and scene loading from the builders
// that the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Hosting
{
    public static class Engine
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Component> pendingAwake = new List<Component>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        private static int buildDepth;
        private static int assetDepth;
        private static string pendingScene;

        /// <summary>The name of the loaded scene.</summary>
        public static string ActiveScene { get; private set; } = "";

        /// <summary>How many exceptions the game's code has thrown into the engine so far.</summary>
        public static int ExceptionCount { get; internal set; }

        internal static bool BuildingAsset
        {
            get { return assetDepth > 0; }
        }

        /// <summary>Registers the code that builds a scene, as a scene file would hold it.</summary>
        public static void RegisterScene(string name, Action builder)
        {
            sceneBuilders[name] = builder;
        }

        public static bool HasScene(string name)
        {
            return sceneBuilders.ContainsKey(name);
        }

        /// <summary>Builds objects as a scene or prefab file holds them: nothing awakes until the outermost build ends.</summary>
        public static void Build(Action build)
        {
            buildDepth++;
            try
            {
                build();
            }
            finally
            {
                EndBuild();
            }
        }

        /// <summary>Builds an asset (a prefab): its objects are outside the scene and never receive messages.</summary>
        public static GameObject BuildAsset(Func<GameObject> build)
        {
            assetDepth++;
            buildDepth++;
            try
            {
                GameObject go = build();
                foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    Placeholders.Fill(mb);
                }
                return go;
            }
            finally
            {
                assetDepth--;
                EndBuild();
            }
        }

        private static void EndBuild()
        {
            if (--buildDepth > 0)
            {
                return;
            }
            while (pendingAwake.Count > 0)
            {
                Component[] batch = pendingAwake.ToArray();
                pendingAwake.Clear();
                foreach (Component c in batch)
                {
                    if (!c.destroyed)
                    {
                        Placeholders.Fill(c);
                    }
                }
                foreach (Component c in batch)
                {
                    if (!c.destroyed && c.gameObject.activeInHierarchy)
                    {
                        Wake(c);
                    }
                }
            }
        }

        internal static void Register(GameObject go)
        {
            if (!go.isAsset)
            {
                objects.Add(go);
            }
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed)
                {
                    yield return go;
                }
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in SceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>Every live MonoBehaviour of the scene, active or not, in creation order.</summary>
        public static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in SceneObjects())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed)
                    {
                        list.Add(mb);
                    }
                }
            }
            return list;
        }

        /// <summary>Calls the named method on every MonoBehaviour of active objects that declares it, as engine and network callbacks reach scripts.</summary>
        public static void SendToAll(string method, params object[] args)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    Messages.Send(mb, method, args, false);
                }
            }
        }

        internal static bool NeedsRectTransform(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.FullName == "UnityEngine.EventSystems.UIBehaviour" || t.FullName == "UnityEngine.Canvas")
                {
                    return true;
                }
            }
            return false;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.isAsset)
            {
                return;
            }
            if (buildDepth > 0)
            {
                pendingAwake.Add(c);
                return;
            }
            if (c.gameObject.activeInHierarchy)
            {
                Wake(c);
            }
        }

        private static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Placeholders.Fill(c);
                if (c is MonoBehaviour mb)
                {
                    Messages.Send(mb, "Awake", null, false);
                }
            }
            if (!c.destroyed && !c.enableCalled && c.enabledState && c.gameObject.activeInHierarchy)
            {
                c.enableCalled = true;
                c.EngineEnable();
                if (c is MonoBehaviour mb)
                {
                    Messages.Send(mb, "OnEnable", null, false);
                }
            }
        }

        private static void Disable(Component c)
        {
            if (!c.enableCalled)
            {
                return;
            }
            c.enableCalled = false;
            c.EngineDisable();
            if (c is MonoBehaviour mb)
            {
                Messages.Send(mb, "OnDisable", null, false);
            }
        }

        internal static List<GameObject> ActiveSubtree(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            Collect(root, list, false);
            return list;
        }

        private static void Collect(GameObject go, List<GameObject> list, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            list.Add(go);
            foreach (Transform child in go.transform.children.ToArray())
            {
                Collect(child.gameObject, list, includeInactive);
            }
        }

        internal static void ActivationChanged(List<GameObject> before, List<GameObject> after, GameObject root)
        {
            if (root.isAsset)
            {
                return;
            }
            foreach (GameObject go in before)
            {
                if (!after.Contains(go))
                {
                    foreach (Component c in go.components.ToArray())
                    {
                        Disable(c);
                        if (c is MonoBehaviour mb)
                        {
                            mb.StopAllCoroutines();
                        }
                    }
                }
            }
            if (buildDepth > 0)
            {
                return;
            }
            foreach (GameObject go in after)
            {
                if (!before.Contains(go))
                {
                    foreach (Component c in go.components.ToArray())
                    {
                        if (!c.destroyed && go.activeInHierarchy)
                        {
                            Wake(c);
                        }
                    }
                }
            }
        }

        internal static void EnabledChanged(Component c)
        {
            if (!c.awoken || c.destroyed || buildDepth > 0 || !c.gameObject.activeInHierarchy)
            {
                return;
            }
            if (c.enabledState)
            {
                Wake(c);
            }
            else
            {
                Disable(c);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
                go.transform.DetachFromParent();
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        // As the engine does: OnDisable, then OnDestroy, for the whole hierarchy while it is still whole.
        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(go, all, true);
            foreach (GameObject g in all)
            {
                Array.ForEach(g.components.ToArray(), Disable);
            }
            foreach (GameObject g in all)
            {
                Array.ForEach(g.components.ToArray(), SendDestroy);
            }
            foreach (GameObject g in all)
            {
                g.components.ForEach(c => c.destroyed = true);
                g.destroyed = true;
                objects.Remove(g);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            Disable(c);
            SendDestroy(c);
            c.destroyed = true;
        }

        private static void SendDestroy(Component c)
        {
            if (c is MonoBehaviour mb && !c.destroyed)
            {
                mb.StopAllCoroutines();
                if (c.awoken)
                {
                    Messages.Send(mb, "OnDestroy", null, false);
                }
            }
        }

        internal static void RequestSceneLoad(string name)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingScene = name;
        }

        /// <summary>Loads a scene at once: what DontDestroyOnLoad did not keep is destroyed, then the scene's builder runs and its objects awake.</summary>
        public static void LoadScene(string name)
        {
            pendingScene = null;
            foreach (GameObject go in SceneObjects())
            {
                if (go.transform.parent == null && !go.dontDestroyOnLoad && !go.destroyed)
                {
                    DestroyNow(go);
                }
            }
            ActiveScene = name;
            Build(sceneBuilders[name]);
        }

        /// <summary>Runs one frame: Start, physics, Update, coroutines, LateUpdate, rendering, end-of-frame routines, destruction and a requested scene load.</summary>
        public static void Frame()
        {
            Time.Advance();
            Input.BeginFrame();
            CallStarts();
            Physics.Simulate(Time.deltaTime);
            ForEachEnabled(mb => Messages.Send(mb, "Update", null, false));
            ResumeCoroutines(Coroutine.Phase.Update);
            ForEachEnabled(mb => Messages.Send(mb, "LateUpdate", null, false));
            Animator.FireEvents();
            Camera.RenderAll();
            ResumeCoroutines(Coroutine.Phase.EndOfFrame);
            // Due destructions run last, after the end-of-frame coroutines, while Unity completes
            // destruction after the update loop and before rendering.
            ProcessDestroys();
            if (pendingScene != null)
            {
                LoadScene(pendingScene);
            }
        }

        private static void CallStarts()
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.started && mb.enableCalled && !mb.destroyed)
                {
                    mb.started = true;
                    Messages.Send(mb, "Start", null, false);
                }
            }
        }

        private static void ForEachEnabled(Action<MonoBehaviour> action)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.enableCalled && !mb.destroyed)
                {
                    if (!mb.started)
                    {
                        mb.started = true;
                        Messages.Send(mb, "Start", null, false);
                        if (!mb.enableCalled || mb.destroyed)
                        {
                            continue;
                        }
                    }
                    action(mb);
                }
            }
        }

        private static void ResumeCoroutines(Coroutine.Phase phase)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                foreach (Coroutine c in mb.coroutines.ToArray())
                {
                    if (!mb.destroyed)
                    {
                        c.Step(phase);
                    }
                }
            }
        }

        private static void ProcessDestroys()
        {
            KeyValuePair<Object, float>[] due = pendingDestroy.FindAll(p => p.Value <= Time.time).ToArray();
            pendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (KeyValuePair<Object, float> p in due)
            {
                DestroyNow(p.Key);
            }
        }

        /// <summary>Tells every script the application is pausing or resuming.</summary>
        public static void Pause(bool paused)
        {
            SendToAll("OnApplicationPause", paused);
        }

        /// <summary>Ends the run as the engine does: OnApplicationQuit to every script, then PlayerPrefs are written.</summary>
        public static void Quit()
        {
            SendToAll("OnApplicationQuit");
            // Only the message and the save happen here; Unity also destroys every object when
            // quitting, so OnDisable and OnDestroy follow OnApplicationQuit there but not in this
            // loop.
            PlayerPrefs.Save();
        }

        /// <summary>Forgets every object (marked destroyed without messages), scene and registered asset, and restarts time, so that a new run starts clean.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            pendingAwake.Clear();
            pendingDestroy.Clear();
            sceneBuilders.Clear();
            pendingScene = null;
            buildDepth = 0;
            assetDepth = 0;
            ActiveScene = "";
            ExceptionCount = 0;
            Time.Reset();
            Resources.Clear();
            PhotonNetwork.ResetStandIn();
            Input.Reset();
            global::EasyTouch.Reset();
            UnityEngine.AI.NavMesh.ClearWalkable();
            Animator.ClearEvents();
            AudioListener.volume = 1f;
            AudioSource.Played.Clear();
        }
    }
}
