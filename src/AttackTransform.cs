/*
 * Attaches an integer priority, editable in the Inspector, to a GameObject.
 */
using UnityEngine;

public class AttackTransform : MonoBehaviour
{
    [SerializeField]
    public int priority;
}
