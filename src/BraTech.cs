/*
 * Tints the material of every mesh beneath it, inactive ones included.
 */
using UnityEngine;

public class BraTech : MonoBehaviour
{
    public void Colorize(Color color)
    {
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true))
        {
            mr.material.color = color;
        }
    }
}
