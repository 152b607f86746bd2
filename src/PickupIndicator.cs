/*
 * Shows a countdown made of five bars that shrink one after another over a chosen time, then hides
 * every child renderer. Show resets the clock and sets each bar back to full width, and Update
 * advances the clock by frame time. Bars 0 and 4 each take one eighth of the time and bars 1 to 3
 * take two eighths each.
 */
using UnityEngine;

public class PickupIndicator : MonoBehaviour {

	[SerializeField]
	ProgressBarInfo[] progressBars;

	float timeShown = 0;
	float showTime = 1;

	void Start() {
		foreach (var bar in progressBars) {
			bar.SetDefaultLocalScale();
		}
		Hide();
	}

	void Update() {
		if(timeShown < showTime) {
			// Worked example: with showTime 2 and timeShown 0.5, progress is 0.25, which falls in
			// the 1/8 to 3/8 band, so bar 1 is scaled to 1 - (0.125 / 0.25) = 0.5.
			var progress = timeShown / showTime;
			if(progress <= 1f/8f) {
				progressBars[0].Scale(1f - (progress / (1f/8f)));
			} else if(progress <= 3f/8f) {
				progressBars[1].Scale(1f - ((progress - (1f/8f)) / (2f/8f)));
			} else if(progress <= 5f/8f) {
				progressBars[2].Scale(1f - ((progress - (3f/8f)) / (2f/8f)));
			} else if(progress <= 7f/8f) {
				progressBars[3].Scale(1f - ((progress - (5f/8f)) / (2f/8f)));
			} else if(progress <= 1f) {
				progressBars[4].Scale(1f - ((progress - (7f/8f)) / (1f/8f)));
			}

			timeShown += Time.deltaTime;
			if(timeShown >= showTime) {
				Hide();
			}
		}
	}

	public void Show(float t) {
		timeShown = 0;
		showTime = t;
		foreach(var r in GetComponentsInChildren<Renderer>()) {
			r.enabled = true;
		}
		foreach (var bar in progressBars) {
			bar.Scale(1f);
		}
	}

	public void Hide() {
		foreach(var r in GetComponentsInChildren<Renderer>()) {
			r.enabled = false;
		}
	}

	[System.Serializable]
	class ProgressBarInfo {
		public GameObject gameObject;
		Vector3 defaultLocalScale;

		public void SetDefaultLocalScale() {
			defaultLocalScale = gameObject.transform.localScale;
		}

		/// <summary>
		/// Only x is scaled, as a fraction of the width saved by SetDefaultLocalScale, so that save
		/// has to happen before the first Scale call.
		/// </summary>
		public void Scale(float t) {
			var scale = defaultLocalScale;
			gameObject.transform.localScale = new Vector3(scale.x * t, scale.y, scale.z);
		}
	}
}
