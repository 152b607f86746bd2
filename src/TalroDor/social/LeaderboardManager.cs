/*
 * Signs the player in to the platform's game service through UnityEngine.Social, reports scores
 * to the leaderboard LEADERBOARDID while signed in, and opens the leaderboard UI, signing in first
 * if needed.
 */
using System;
using UnityEngine;

namespace TalroDor.social
{
    public static class LeaderboardManager
    {
        public static string LEADERBOARDID = "LEADERBOARD_ID";
        public static bool LEADERBOARD_INIT_IS_INITIALIZED;

        public static void Init()
        {
            Social.localUser.Authenticate(success =>
            {
                Debug.Log("Leaderboard sign-in " + (success ? "succeeded" : "failed"));
            });
        }

        public static void ReportScore(int score)
        {
            if (!Social.localUser.authenticated)
            {
                return;
            }
            Social.ReportScore(score, LEADERBOARDID, success =>
            {
                Debug.Log("Leaderboard score " + score + (success ? " reported" : " not reported"));
            });
        }

        public static void ShowLeaderboardUI()
        {
            if (Social.localUser.authenticated)
            {
                Social.ShowLeaderboardUI();
                return;
            }
            Social.localUser.Authenticate(success =>
            {
                Social.ShowLeaderboardUI();
            });
        }
    }
}
