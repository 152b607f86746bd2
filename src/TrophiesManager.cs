using UnityEngine;

public class TrophiesManager : MonoBehaviour 
{
	public static int trophyUnlocked; // Which trophy are we working towards?
	public static int curTrophyKills; // How many cumulative kills for the current trophy? could be a lot 
	[SerializeField] private int[] trophyKillReq; // there are more values listed here than trophies in order to allow for setting a target after the last real trophy. Simply add more values as needed.
    
	public static TrophiesManager trophiesManager;

	public static TrophiesManager Instance()
	{
		return trophiesManager;
	}
	
	// Take the current cumulative total of kills for the season and add them to the current tally. Then loop through the number of trophies to determine how many have been earned and store the highest as a player gets more.
	// Pass in kills and returns if a new trophy was unlocked
	public bool SubmitKills(int kills) {
		if (trophyUnlocked >= trophyKillReq.Length - 1) { 
			return false;
		}

		curTrophyKills += kills;

		bool newTrophyUnlocked = false;
		for (int t = trophyUnlocked; t < trophyKillReq.Length - 1; t++)
		{
			if (curTrophyKills >= trophyKillReq[t + 1])
			{
				trophyUnlocked++; 
				newTrophyUnlocked = true;
				Save();
			}
		}
		return newTrophyUnlocked;
	}

	public int GetTargetKills(int forTrophyLevel)
	{
		if (forTrophyLevel < 0 || forTrophyLevel >= trophyKillReq.Length)
		{
			return -1;
		}
		return trophyKillReq[forTrophyLevel];
	}

	public int GetCurrentTargetKills()
	{
		return GetTargetKills(trophyUnlocked + 1);
	}

	private void Awake() {
        trophiesManager = this;
		trophyUnlocked = PlayerPrefs.GetInt("trophyUnlocked", -1);
		curTrophyKills = PlayerPrefs.GetInt("curTrophyKills", 0);
	}

	// they could close the game at any point, save info
	private void OnApplicationPause(bool pause) {
		if (!pause) { // only want to save when the application is switched out, not when coming back in to it.
            return;
		}
		Save();
	}

	private void OnApplicationQuit() {
		Save();
	}

	private void Save() {
		PlayerPrefs.SetInt("trophyUnlocked", trophyUnlocked);
		PlayerPrefs.SetInt("curTrophyKills", curTrophyKills);
		PlayerPrefs.Save();
	}
}
