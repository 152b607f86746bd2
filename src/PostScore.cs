/*
 * Awake wires a Button on the same object to report the Inspector-set score, 10 by default, to
 * LeaderboardManager.
 */
using UnityEngine;
using UnityEngine.UI;
using TalroDor.social;

public class PostScore : MonoBehaviour {

		public int score = 10;
		void Awake() {
				GetComponent<Button>().onClick.AddListener (OnClicked);
		}
		
		private void OnClicked() {
				LeaderboardManager.ReportScore (score);
		}
}
