// Stand-in for UnityEngine.LayerMask: layer names from a fixed table, as the project's tag manager holds them.
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Players", "Pickups", "World", "Mines", "Obstacles", "Gibs", "UI_World", "FootstepZone",
            "HighScoreSnapshot", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", ""
        };

        private int mask;

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(names, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < names.Length ? names[layer] : "";
        }

        public static implicit operator int(LayerMask m)
        {
            return m.mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m;
            m.mask = intVal;
            return m;
        }
    }
}
