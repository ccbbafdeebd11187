// Stand-in for Google Play Games' platform: sign-in takes the name from PlayerName, which the host sets; scores are logged.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        /// <summary>The signed-in player's name; null or empty makes sign-in fail.</summary>
        public static string PlayerName;

        public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();

        private readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser
        {
            get { return user; }
        }

        /// <summary>
        /// Always calls back success, with no server involved.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("Play Games score " + score + " reported to " + board);
            if (callback != null)
                callback(true);
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("Play Games leaderboard shown");
        }
    }

    public class PlayGamesLocalUser : ILocalUser
    {
        public string userName { get; private set; }

        public bool authenticated { get; private set; }

        /// <summary>
        /// Succeeds exactly when PlayerName is non-empty, with no account prompt and no Play Games
        /// services reached.
        /// </summary>
        public void Authenticate(Action<bool, string> callback)
        {
            authenticated = !string.IsNullOrEmpty(PlayGamesPlatform.PlayerName);
            userName = authenticated ? PlayGamesPlatform.PlayerName : string.Empty;
            callback(authenticated, authenticated ? null : "No Play Games player is set");
        }
    }
}
