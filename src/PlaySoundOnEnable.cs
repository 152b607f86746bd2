/*
 * Plays the clip once at this object's position every time the object is enabled, if a clip is
 * set.
 */
using UnityEngine;

public class PlaySoundOnEnable : MonoBehaviour {

	[SerializeField]
	AudioClip sound;

	void OnEnable() {
		if(sound != null) {
			AudioSource.PlayClipAtPoint(sound, transform.position);
		}
	}
}
