// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms.ILocalUser: no game service on
// this device, so the local user is never signed in, a reported score fails and the leaderboard
// UI cannot open.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        private sealed class LocalUser : ILocalUser
        {
            public bool authenticated
            {
                get { return false; }
            }

            public void Authenticate(Action<bool> callback)
            {
                callback?.Invoke(false);
            }
        }

        public static ILocalUser localUser { get; } = new LocalUser();

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public static void ShowLeaderboardUI()
        {
            Debug.Log("Social: cannot open the leaderboard UI: no user is signed in");
        }
    }
}
