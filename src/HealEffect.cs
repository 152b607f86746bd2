/*
 * Bobs the object between −0.5 and 0.5 on local y while keeping local x and z; speed 2 repeats
 * about every 3.1 seconds.
 */
using UnityEngine;

public class HealEffect : MonoBehaviour
{
    [SerializeField]
    private float speed;

    void Update()
    {
        transform.localPosition = new Vector3(transform.localPosition.x, Mathf.Sin(Time.time * speed) / 2, transform.localPosition.z);
    }
}
