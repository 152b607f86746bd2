// Stand-in for UnityEngine.RectTransform: a Transform with a rectangle for UI layout, its size
// sizeDelta plus the anchors' share of the parent rectangle, placed around the pivot.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform p)
                {
                    Rect r = p.rect;
                    size.x += r.width * (anchorMax.x - anchorMin.x);
                    size.y += r.height * (anchorMax.y - anchorMin.y);
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
