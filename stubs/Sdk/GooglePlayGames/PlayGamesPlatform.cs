// Stand-in for the Play Games plug-in: sign-in always succeeds; reports are kept per id while signed in.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static PlayGamesPlatform Instance { get; private set; }

        readonly LocalUser user = new LocalUser();
        readonly Dictionary<string, double> progress = new Dictionary<string, double>();
        readonly Dictionary<string, long> scores = new Dictionary<string, long>();

        public static PlayGamesPlatform Activate()
        {
            Instance = new PlayGamesPlatform();
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return user; } }

        public void SignOut()
        {
            user.authenticated = false;
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (user.authenticated)
            {
                this.progress[achievementID] = progress;
            }
            callback?.Invoke(user.authenticated);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (user.authenticated && (!scores.TryGetValue(board, out long best) || score > best))
            {
                scores[board] = score;
            }
            callback?.Invoke(user.authenticated);
        }

        /// <summary>
        /// This logs the stored progress, where the plug-in would open its achievements screen.
        /// </summary>
        public void ShowAchievementsUI()
        {
            foreach (var p in progress)
            {
                Debug.Log("[achievements] " + p.Key + " progress " + p.Value);
            }
        }

        public void ShowLeaderboardUI()
        {
            foreach (var s in scores)
            {
                Debug.Log("[leaderboards] " + s.Key + " best " + s.Value);
            }
        }

        class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }

            /// <summary>
            /// Sign-in succeeds at once here, with no sign-in screen, while the plug-in signs in
            /// through Google Play services and that sign-in can fail.
            /// </summary>
            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                Debug.Log("[play games] signed in");
                callback?.Invoke(true);
            }
        }
    }
}
