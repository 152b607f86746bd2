/*
 * Lays out body parts in a row under itself, spacing units apart, in the order they are added.
 */
using UnityEngine;

public class Carousel : MonoBehaviour
{
    [SerializeField]
    private float spacing = 2f;

    public void AddEntry(BodyPart part)
    {
        part.transform.SetParent(transform);
        part.transform.localPosition = Vector3.right * spacing * (transform.childCount - 1);
        part.transform.localRotation = Quaternion.identity;
        part.transform.localScale = Vector3.one;
    }
}
