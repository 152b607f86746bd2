/*
 * Radial cooldown button for the local player's special. Pressing it calls TrySpecial; if a
 * positive refill time comes back, it empties the meter and refills it over that time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class SpecialButton : MonoBehaviour
{
	[SerializeField] private Image radialImage;

	void OnEnable()
	{
		radialImage.fillAmount = 1;
	}

	public void OnPressed()
	{
		if (NetworkedPlayer.myPlayer!=null)
		{
			float refillDuration = NetworkedPlayer.myPlayer.TrySpecial();
			if (refillDuration > 0.0f)
			{
				radialImage.fillAmount = 0;
				StartCoroutine(RefillMeter(refillDuration));
			}
		}
	}

	IEnumerator RefillMeter(float duration)
	{
		float fillStartTime = Time.time;
		while (radialImage.fillAmount < 1f)
		{
			yield return new WaitForEndOfFrame();
			// Fill is elapsed time over duration, clamped. With a 4-second refill, 1 second in
			// gives 0.25. The meter jumps to full early if the local player dies.
			radialImage.fillAmount = Mathf.Clamp((Time.time-fillStartTime)/duration,0.0f,1.0f);
			if (NetworkedPlayer.myPlayer!=null && !NetworkedPlayer.myPlayer.IsAlive())
			{
				radialImage.fillAmount = 1.0f;
				yield break;
			}
		}
	}
}
