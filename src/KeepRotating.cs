using UnityEngine;

public class KeepRotating : MonoBehaviour
{
    [SerializeField]
    private bool locally;

    // Rotation speed (degrees per second)
    public float degreesPerSecond = 15.0f;

    // Update is called once per frame
    void Update()
    {
        // Rotate around in circles
        transform.Rotate(Vector3.up, degreesPerSecond * Time.deltaTime, locally ? Space.Self : Space.World);
    }
}
