/*
 * Records whether a pointer is held on this UI element, so other code can poll it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TutorialButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Stays true from pointer down until that pointer is released.
    /// </summary>
    public bool isPressed = false;

    public void OnPointerDown(PointerEventData data)
    {
        isPressed = true;
    }

    public void OnPointerUp(PointerEventData data)
    {
        isPressed = false;
    }
}
