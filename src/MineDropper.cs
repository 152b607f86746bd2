/*
 * Component holding one Transform reference, dropperTransform, set in the Unity inspector.
 */
using UnityEngine;

public class MineDropper : MonoBehaviour
{
    [SerializeField]
    public Transform dropperTransform;
}
