/*
 * Spawns an effect and plays a sound where the object appears. On Hit it plays the death effect
 * and sound at the same spot, then deactivates the object instead of destroying it.
 */
using UnityEngine;

public class HologramEnemy : MonoBehaviour
{
    [SerializeField]
    GameObject spawnEffect;

    [SerializeField]
    GameObject dieEffect;

    [SerializeField]
    AudioClip spawnSound;

    [SerializeField]
    AudioClip dieSound;

    // Start is called before the first frame update
    void Start()
    {
        Instantiate(spawnEffect, transform.position, transform.rotation);
        AudioSource.PlayClipAtPoint(spawnSound, transform.position);
    }

    public void Hit()
    {
        Instantiate(dieEffect, transform.position, transform.rotation);
        AudioSource.PlayClipAtPoint(dieSound, transform.position);
        gameObject.SetActive(false);
    }
}
