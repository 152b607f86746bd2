/*
 * Plays game sounds by GameSound key through one persistent instance set in Awake. Clips come from
 * a serialized list searched in order, the first matching entry wins, and an unmatched key plays
 * nothing. There are three outputs: positional one-shots at a world point, a shared 2D source used
 * for both one-shots and loops, and a menu music source that Update fades out after StopMenuMusic.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{
	[System.Serializable]
	public class GameSoundEntry
	{
		public GameSound gameSound;
		public AudioClip soundClip;
	}

	static SoundManager soundManager;
	
	[SerializeField] private List<GameSoundEntry> soundDict;

	[SerializeField] private AudioSource audioSource2D;
	[SerializeField] private AudioSource menuMusic;

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		soundManager = this;
	}

	public static void PlaySoundAt(GameSound sound, Vector3 pos, float vol = 1)
	{
		foreach (GameSoundEntry entry in soundManager.soundDict)
		{
			if (entry.gameSound == sound)
			{
				AudioSource.PlayClipAtPoint(entry.soundClip,pos,vol);
				return;
			}
		}
	}

	public void PlayMenuSound(bool forward)
	{
		if (forward)
			PlaySound2D(GameSound.Menu_Forward);
		else
			PlaySound2D(GameSound.Menu_Back);
	}

	public static void PlayMenuSoundStatic(bool forward)
	{
		if (soundManager != null) 
			soundManager.PlayMenuSound(forward);
	}

	public static void PlaySound2D(GameSound sound, float vol = 1)
	{
		foreach (GameSoundEntry entry in soundManager.soundDict)
		{
			if (entry.gameSound == sound)
			{
				// Clearing loop stops a loop started by PlayLoop2D from repeating once its current
				// pass ends, while the one-shot plays over it.
				soundManager.audioSource2D.loop = false;
				soundManager.audioSource2D.PlayOneShot(entry.soundClip,vol);
				return;
			}
		}
	}

	public static void PlayLoop2D(GameSound sound, float vol = 1)
	{
		foreach (GameSoundEntry entry in soundManager.soundDict)
		{
			if (entry.gameSound == sound)
			{
				soundManager.audioSource2D.loop = true;
				// Called every frame while wanted: the loop starts once and goes on until StopSound2D.
				if (soundManager.audioSource2D.clip != entry.soundClip || !soundManager.audioSource2D.isPlaying)
				{
					soundManager.audioSource2D.clip = entry.soundClip;
					// Volume is applied only when the loop starts or restarts, so later calls with
					// a different vol leave a running loop unchanged.
					soundManager.audioSource2D.volume = vol;
					soundManager.audioSource2D.Play();
				}
				return;
			}
		}
	}

	public static void StopSound2D()
	{
		if (soundManager.audioSource2D.isPlaying)
		{
			soundManager.audioSource2D.Stop();
		}
		// Volume goes back to 1 because PlayLoop2D may have changed it, and one-shots use the same
		// source.
		soundManager.audioSource2D.volume = 1f;
	}

	private bool fading = false;
	public static void StopMenuMusic()
	{
		soundManager.fading = true;
	}

	public static void PlayMenuMusic()
	{
		// A play request ends a fade-out that is still going.
		soundManager.fading = false;
		soundManager.menuMusic.volume = 1f;
		if (!soundManager.menuMusic.isPlaying)
		{
			soundManager.menuMusic.Play();
		}
	}

	void Update()
	{
		if (fading)
		{
			// Volume falls by 1 per second, so a fade from full takes about one second. The music
			// is then stopped and reset to 1 for the next play.
			menuMusic.volume -= Time.deltaTime;
			if (menuMusic.volume <= 0)
			{
				menuMusic.Stop();
				menuMusic.volume = 1f;
				fading = false;
			}
		}
	}
}
