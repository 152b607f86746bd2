// Stand-ins for UnityEngine.Canvas, CanvasGroup and ICanvasRaycastFilter: a canvas covers the
// screen and keeps the camera it is drawn for; a group keeps its alpha. Nothing is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;

        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
