// Stand-in for UnityEngine.Component and Behaviour: the link to the GameObject, component lookups,
// and Behaviour.enabled with OnEnable/OnDisable.
using System;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;
        internal bool awoken;
        internal bool filled;
        internal bool started;
        internal bool enableCalled;

        public GameObject gameObject
        {
            get { return gameObjectRef; }
        }

        public Transform transform
        {
            get { return gameObjectRef.transform; }
        }

        public override string name
        {
            get { return gameObjectRef != null ? gameObjectRef.name : base.name; }
            set
            {
                if (gameObjectRef != null)
                {
                    gameObjectRef.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public string tag
        {
            get { return gameObjectRef.tag; }
            set { gameObjectRef.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return gameObjectRef.tag == tag;
        }

        public T GetComponent<T>()
        {
            return gameObjectRef.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObjectRef.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return gameObjectRef.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObjectRef.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObjectRef.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObjectRef.GetComponentInParent<T>();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return gameObjectRef.GetComponentsInParent<T>(includeInactive);
        }

        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            gameObjectRef.SendMessage(methodName, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            gameObjectRef.SendMessage(methodName, value, options);
        }

        /// <summary>Engine-side work of a stand-in component when it becomes enabled and active (e.g. a collider joins the physics world).</summary>
        protected internal virtual void EngineEnable()
        {
        }

        /// <summary>Engine-side work when it stops being enabled and active, or is destroyed.</summary>
        protected internal virtual void EngineDisable()
        {
        }

        /// <summary>The enabled flag of the components that have one (Behaviour, Collider, Renderer); the engine's hooks follow it.</summary>
        internal bool enabledState = true;

        internal void SetEnabledState(bool value)
        {
            if (enabledState != value)
            {
                enabledState = value;
                Engine.EnabledChanged(this);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled
        {
            get { return enabledState; }
            set { SetEnabledState(value); }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledState && gameObjectRef != null && gameObjectRef.activeInHierarchy; }
        }
    }
}
