/*
 * Gives every mesh renderer under this part, inactive ones included, a single tinted material
 * instance, and destroys material instances when the part is destroyed.
 */
using UnityEngine;

public class SkinPart : MonoBehaviour
{
    public Material Colorize(Color color)
    {
        Material sharedMat = null;
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true))
        {
            if(sharedMat != null)
            {
                mr.sharedMaterial = sharedMat;
            }
            else
            {
                // Reading material makes a per-renderer copy; only the first is tinted and then
                // shared by the rest, and with no renderers null is returned.
                mr.material.color = color;
                sharedMat = mr.material;
            }
        }
        return sharedMat;
    }

    public void ShareMaterial(Material sharedMaterial)
    {
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true))
        {
            mr.sharedMaterial = sharedMaterial;
        }
    }

    void OnDestroy()
    {
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true))
        {
            Destroy(mr.material);
        }
    }
}
