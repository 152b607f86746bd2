/*
 * Awake wires a Button on the same object to open the leaderboard UI; without a Button, Awake
 * throws.
 */
using UnityEngine;
using UnityEngine.UI;
using TalroDor.social;

public class OpenLeaderboard : MonoBehaviour {
		
		void Awake() {
				GetComponent<Button>().onClick.AddListener (OnClicked);
		}

		private void OnClicked() {
				LeaderboardManager.ShowLeaderboardUI ();
		}
}
