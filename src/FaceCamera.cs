/*
 * Turns the object about the vertical axis only, to face the main camera.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour {

	void Update () {
        if (Camera.main != null)
            transform.rotation = Quaternion.LookRotation(new Vector3(Camera.main.transform.position.x - transform.position.x, 0f, Camera.main.transform.position.z - transform.position.z));
	}
}
