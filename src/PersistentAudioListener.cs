/*
 * Keeps one audio listener object alive across scene loads: a later one is destroyed as it wakes.
 * Move repositions the one kept and does nothing before any exists.
 */
using UnityEngine;

public class PersistentAudioListener : MonoBehaviour {

    private static PersistentAudioListener pal;
    
	void Awake () {
        if (pal != null && pal != this) {
            Destroy (gameObject);
            return;
        }
        DontDestroyOnLoad (gameObject);
        pal = this;
	}

    public static void Move(Vector3 pos){
        if (pal == null) {
            return;
        }
        pal.transform.position = pos;
    }
}
