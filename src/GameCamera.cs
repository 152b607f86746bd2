/*
 * Awake stores this object's Camera statically, and Instance returns it, or null before then.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour {
    private static Camera gameCamera;

    public static Camera Instance() {
        return gameCamera;
    }

    private void Awake() {
        gameCamera = gameObject.GetComponent<Camera>();
    }
}
