// Stand-in for UnityEngine.Camera: a real perspective (or orthographic) projection between world,
// screen and rays; nothing is drawn. Enabled cameras on active objects "render" once a frame, which
// sends OnPostRender to the scripts on their object, as Render() does once.
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> live = new List<Camera>();

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                live.RemoveAll(c => c.destroyed);
                return live.Find(c => c.CompareTag("MainCamera"));
            }
        }

        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        /// <summary>Screen pixels (origin bottom left); z is the depth in world units in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(p.z), w = h * pixelWidth / pixelHeight;
            return new Vector3((0.5f + 0.5f * p.x / w) * pixelWidth, (0.5f + 0.5f * p.y / h) * pixelHeight, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z), w = h * pixelWidth / pixelHeight;
            Vector3 p = new Vector3((2f * position.x / pixelWidth - 1f) * w, (2f * position.y / pixelHeight - 1f) * h, position.z);
            return transform.position + transform.rotation * p;
        }

        /// <summary>A ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }

        public void Render()
        {
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                if (mb.enabled && !mb.destroyed)
                {
                    Messages.Send(mb, "OnPostRender", null, false);
                }
            }
        }

        internal static void RenderAll()
        {
            live.RemoveAll(c => c.destroyed);
            foreach (Camera c in live.ToArray())
            {
                if (c.isActiveAndEnabled)
                {
                    c.Render();
                }
            }
        }

        protected internal override void EngineEnable()
        {
            if (!live.Contains(this))
            {
                live.Add(this);
            }
        }

        protected internal override void EngineDisable()
        {
            live.Remove(this);
        }

        private float HalfHeight(float depth)
        {
            return orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }
    }
}
