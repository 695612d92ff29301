/*
 * Wraps Unity's Social API, which Start routes to the Google Play Games platform, to handle
 * sign-in, achievements and leaderboards. Awake publishes a static instance. Subscribers to notify
 * learn of sign-in and sign-out through Message values, and the argument array is empty. Reporting
 * calls only log the outcome. The show-UI methods sign in first when needed and open the UI only
 * if sign-in succeeds.
 */
using Fenvaria;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Fenvaria
{
    /// <summary>
    /// This class handles interaction with social networks where the player
    /// has achievement and/or leaderboard support.
    /// </summary>
    public class SocialManager : MonoBehaviour
    {
        public static SocialManager instance { get; private set; }

        void Awake()
        {
            // Each SocialManager that wakes overwrites this reference, so the last one to run
            // Awake is the one returned.
            instance = this;
        }

        void Start()
        {
            GooglePlayGames.PlayGamesPlatform.Activate();
        }

        public enum Message
        {
            Connected,
            Disconnected
        }

        public event Action<Message, object[]> notify;

        [Header("Store")]
        public Store store;

        void Notify(Message what, params object[] args)
        {
            // A null check is needed because the event is null when nothing has subscribed.
            if(notify != null)
            {
                notify(what, args);
            }
        }

        public void Login(Action<bool> done = null)
        {
            Log.print("[i] SocialManager: attempting sign in...");

            Social.localUser.Authenticate((success) =>
            {
                Log.print("[i] Social sign in status: " + success);

                // A failed sign-in raises no event, but the done callback still runs and receives
                // false.
                if(success)
                    Notify(SocialManager.Message.Connected);

                if (done != null)
                    done(success);
            });
        }

        public void Logout()
        {
            Log.print("[i] SocialManager: signing out");
            GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
            // Disconnected is sent straight after the sign-out call, whether or not a user was
            // signed in.
            Notify(SocialManager.Message.Disconnected);
        }

        public bool isLoggedIn
        {
            get
            {
                return Social.localUser.authenticated;
            }
        }

        public void ReportProgress(string achievementId, float progress)
        {
            Social.ReportProgress(achievementId, progress, ok =>
            {
                Log.print("[i] SocialManager: report progress achievementId " + achievementId +
                    " progress " + progress + " ok? " + ok);
            });
        }
        public void UnlockAchievement(string achievementId)
        {
            // Under the Play Games plugin, progress 100 unlocks an achievement and progress 0
            // reveals a hidden one.
            ReportProgress(achievementId, 100f);
        }
        public void RevealAchievement(string achievementId)
        {
            ReportProgress(achievementId, 0f);
        }

        public void ReportScore(string leaderboardId, long score)
        {
            Social.ReportScore(score, leaderboardId, ok =>
            {
                Log.print("[i] SocialManager: report score leaderboardId " + leaderboardId +
                    " score " + score + " ok? " + ok);
            });
        }

        public void ShowAchievementsUI()
        {
            if(isLoggedIn == false)
            {
                Login((ok) =>
                {
                    if(ok)
                        Social.ShowAchievementsUI();
                });

                // Returning here keeps the UI from opening before the asynchronous sign-in has
                // finished.
                return;
            }

            Social.ShowAchievementsUI();
        }

        public void ShowLeaderboardUI()
        {
            if (isLoggedIn == false)
            {
                Login((ok) =>
                {
                    if (ok)
                        Social.ShowLeaderboardUI();
                });

                return;
            }

            Social.ShowLeaderboardUI();
        }
    }
}
