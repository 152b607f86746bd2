/*
 * A crown model on a head, shown on the match leader; a head has one per armour priority.
 * Hide tells whether it was showing, so a hide effect plays only for a crown that was seen.
 */
using UnityEngine;

public class Crown : MonoBehaviour
{
    public int priority;

    [SerializeField]
    private Vector3 topOffset;

    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public bool Hide()
    {
        bool wasVisible = gameObject.activeSelf;
        gameObject.SetActive(false);
        return wasVisible;
    }

    public Vector3 Top()
    {
        return transform.TransformPoint(topOffset);
    }
}
