/*
 * Keeps a scoreboard of MatchInfoEntry rows in step with a list of scoreboard entries, matching
 * rows by player together with AI view id. Populate removes rows with no match, updates and
 * reorders the rows that remain, and copies the prototype for new entries. It then adds an invite
 * row at the end while the room still has free slots. Refresh only updates rows that already
 * exist.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerList : MonoBehaviour {

	[SerializeField]
	MatchInfoEntry entryProto;
	[SerializeField]
	GameObject inviteEntry;
	[SerializeField]
	bool populateOnEnable;

	// Only populate when shown, then fetch score info
	void OnEnable() {
		if(populateOnEnable) {
			var scoresList = MatchManager.Instance().ScoresList();
			if(scoresList != null) {
				Populate(scoresList);
			}
		}
	}


	// Always leave the prototype
	public void Purge() {
		// Inactive rows are included here, so hidden rows are purged too.
		foreach(var entry in GetComponentsInChildren<MatchInfoEntry>(true)) {
			if(entry != entryProto) {
				Destroy(entry.gameObject);
			}
		}
	}

	public void Populate(List<ScoreboardEntry> scoreboardEntries) {
		if(inviteEntry != null) {
			inviteEntry.SetActive(false);
		}

		// First: remove extras
		var entries = GetComponentsInChildren<MatchInfoEntry>();
		foreach(var e in entries) {
			// Still there?
			var needThis = false;
			foreach(var s in scoreboardEntries) {
				if(s.player == e.player && s.aiPhotonViewId == e.aiPhotonViewId) {
					needThis = true;
					break;
				}
			}
			if(!needThis) {
				// Destroy takes effect at frame end, so rows removed here are still found by the
				// second search. They match no entry, so they are left alone there.
				Destroy(e.gameObject);
			}
		}

		// Second: add new players
		foreach(var s in scoreboardEntries) {
			// Got that one?
			var haveIt = false;
			entries = GetComponentsInChildren<MatchInfoEntry>();
			foreach(var e in entries) { 
				if(s.player == e.player && s.aiPhotonViewId == e.aiPhotonViewId) {
					e.SetStats(s.xp, s.kills, s.deaths, s.ping);
					// Moving each matched row to the end, in list order, leaves the existing rows
					// in the same order as scoreboardEntries.
					e.rectTransform().SetAsLastSibling();
					haveIt = true;
					break;
				}
			}
			if(!haveIt) {
				entryProto.MakeCopy(s);
			}
		}

		// The invite row shows only while there are fewer entries than maxPlayers, and it always
		// sits last.
		if(PhotonNetwork.room != null && scoreboardEntries.Count < PhotonNetwork.room.maxPlayers && inviteEntry != null) {
			inviteEntry.SetActive(true);
			inviteEntry.GetComponent<RectTransform>().SetAsLastSibling();
		}
	}

	/// <summary>
	/// Updates every row matching the entry's player and AI id. No row is created when none
	/// matches.
	/// </summary>
	public void Refresh(ScoreboardEntry e) {
		var entries = GetComponentsInChildren<MatchInfoEntry>();
		foreach(var entry in entries) { 
			if(entry.player == e.player && entry.aiPhotonViewId == e.aiPhotonViewId) {
				entry.RefreshVisuals();
				entry.SetStats(e.xp, e.kills, e.deaths, e.ping);
			}
		}
	}
}
