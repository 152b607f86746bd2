/*
 * Spins the object about its local up axis at speed degrees per second.
 */
using UnityEngine;

public class WaterSpin : MonoBehaviour
{ 
    [SerializeField]
    protected float speed = 50f;

    void Update()
    {
        transform.Rotate(Vector3.up * speed * Time.deltaTime);
    }
}
