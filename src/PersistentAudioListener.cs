/*
 * Keeps one audio listener object alive across scene loads. Move repositions the one that woke
 * last and does nothing before any exists.
 */
using UnityEngine;

public class PersistentAudioListener : MonoBehaviour {

    private static PersistentAudioListener pal;
    
	void Awake () {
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
