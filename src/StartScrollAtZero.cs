/*
 * Resets a ScrollRect to position 0 on enable, either at once or by sliding it down from 5.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class StartScrollAtZero : MonoBehaviour 
{
	[SerializeField] private bool animateIn;
	private ScrollRect sr;
	void OnEnable () 
	{
		sr = GetComponent<ScrollRect>();
		if (sr != null && animateIn)
			StartCoroutine(AnimateIn());
		else if (sr != null)
			sr.horizontalNormalizedPosition = sr.verticalNormalizedPosition = 0f;
	}

	IEnumerator AnimateIn()
	{
		sr.horizontalNormalizedPosition = 5f;
		sr.verticalNormalizedPosition = 5f;

		// Both positions fall by 20 per second, so starting from 5 they pass 0 after about 0.25
		// seconds. The loop stops as soon as either goes below 0, and both are then pinned to 0.
		while (sr.horizontalNormalizedPosition >= 0.0f && sr.verticalNormalizedPosition >= 0.0f)
		{
			sr.horizontalNormalizedPosition -= (20f*Time.deltaTime);
			sr.verticalNormalizedPosition -= (20f*Time.deltaTime);
			yield return new WaitForEndOfFrame();
		}
		sr.horizontalNormalizedPosition = 0f;
		sr.verticalNormalizedPosition = 0f;
	}
	
}
