/*
 * Opens the leaderboard UI through LeaderboardManager whenever OnClick runs.
 */
using TalroDor.social;

using UnityEngine;

public class LeaderboardsButton : MonoBehaviour
{
    private void Start()
    {        
    }

    public void OnClick()
    {
        LeaderboardManager.ShowLeaderboardUI();
    }
}
