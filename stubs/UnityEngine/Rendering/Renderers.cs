// Stand-ins for UnityEngine.Renderer, MeshRenderer, LineRenderer, MeshFilter and
// UnityEngine.Rendering.ShadowCastingMode: renderers keep their enabled flag, material and shadow
// settings (Renderer.material makes this renderer's own copy on first use, as Unity does), a line
// keeps its points and width, a filter its mesh. Nothing is drawn.
using System;
using UnityEngine.Hosting;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}

namespace UnityEngine
{
    public abstract class Renderer : Component
    {
        private static Material defaultMaterial;
        private Material shared = DefaultMaterial();
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public bool enabled
        {
            get { return enabledState; }
            set { SetEnabledState(value); }
        }

        public Material sharedMaterial
        {
            get { return shared; }
            set { shared = value; }
        }

        /// <summary>This renderer's own material: the shared one is copied on first access, so changes stay here.</summary>
        public Material material
        {
            get
            {
                if (shared != null && !ReferenceEquals(shared.owner, this))
                {
                    Material copy = (Material)shared.ShallowCopy();
                    copy.name = shared.name + " (Instance)";
                    copy.owner = this;
                    shared = copy;
                }
                return shared;
            }
            set { shared = value; }
        }

        /// <summary>The engine's blank default material, shared by renderers that were given none.</summary>
        private static Material DefaultMaterial()
        {
            return defaultMaterial ?? (defaultMaterial = new Material { name = "Default-Material" });
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = { Vector3.zero, Vector3.forward };
        public float widthMultiplier = 1f;

        public int numPositions
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}
