/*
 * Holds a gun's two particle effects: the crit muzzle effect, which callers move onto a given
 * transform, and a menu muzzle flash that may be absent.
 */
using UnityEngine;

public class Gun : MonoBehaviour
{
    [SerializeField]
    public ParticleSystem critMuzzleEffect;

    [SerializeField]
    private ParticleSystem menuMuzzle;

    public void UpdateCritMuzzleEffectPosition(Transform t)
    {
        // A null transform leaves the effect where it is.
        if (t != null)
        {
            critMuzzleEffect.transform.position = t.position;
            critMuzzleEffect.transform.rotation = t.rotation;
        }
    }

    public void PlayMenuMuzzle()
    {
        if (menuMuzzle != null)
        {
            menuMuzzle.Play();
        }
    }
}
