// Stand-in for Prime31's Google Play Games plug-in (PlayGameServices): plain stand-in keeping sign-in, best scores, achievements and event counts in memory for the run, per device (data folder).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Prime31
{
    public enum GPGLeaderboardTimeScope
    {
        AllTime,
        Today,
        Weekly
    }

    public class PlayGameServices
    {
        const string LOCAL_PLAYER_ID = "local-player";
        const string LOCAL_PLAYER_NAME = "Player";
        // The form the Games client reports a failed connection in; GameServicesGPGS reads serviceErrorCode from it.
        const string NETWORK_ERROR = "CGSStatus(statusCode=NETWORK_ERROR,serviceErrorCode:7,serviceErrorResolution:null,activityResultCode:0,isSuccess:false)";
        const string NOT_SIGNED_IN = "SIGN_IN_REQUIRED";

        static string s_device;
        static bool s_signedIn;
        static readonly List<GPGScore> s_otherScores = new List<GPGScore>();
        static readonly Dictionary<string, long> s_bestScores = new Dictionary<string, long>();
        static readonly List<string> s_achievements = new List<string>();
        static readonly Dictionary<string, int> s_eventCounts = new Dictionary<string, int>();

        /// <summary>The local player's best score per leaderboard id.</summary>
        public static IReadOnlyDictionary<string, long> BestScores { get; } = new ReadOnlyDictionary<string, long>(s_bestScores);

        /// <summary>The steps added per event id.</summary>
        public static IReadOnlyDictionary<string, int> EventCounts { get; } = new ReadOnlyDictionary<string, int>(s_eventCounts);

        /// <summary>Another player's score on a board, as the service would list it among the player's circle; only a test's own call.</summary>
        public static void TestAddScore(string leaderboardId, string playerId, string displayName, long score)
        {
            Device();
            s_otherScores.Add(new GPGScore { playerId = playerId, displayName = displayName, value = score, leaderboardId = leaderboardId });
        }

        public static void authenticate()
        {
            SignIn("authenticate");
        }

        public static void attemptSilentAuthentication()
        {
            SignIn("attemptSilentAuthentication");
        }

        // A data folder stands for a device: another folder starts signed out with nothing kept.
        static void Device()
        {
            // Another Application.persistentDataPath clears sign-in, best scores, achievements,
            // event counts and test scores, whereas the real service keeps these for the signed-in
            // account across installs and devices.
            if (s_device != Application.persistentDataPath)
            {
                s_device = Application.persistentDataPath;
                s_signedIn = false;
                s_bestScores.Clear();
                s_achievements.Clear();
                s_eventCounts.Clear();
                s_otherScores.Clear();
            }
        }

        // PLAY_GAMES_SIGN_IN_ERROR names the failure the Games client reports instead of signing in (e.g. SIGN_IN_REQUIRED).
        static void SignIn(string call)
        {
            Device();
            Debug.Log("PlayGameServices." + call);
            string error = Environment.GetEnvironmentVariable("PLAY_GAMES_SIGN_IN_ERROR");
            if (Application.internetReachability == NetworkReachability.NotReachable || !string.IsNullOrEmpty(error))
            {
                string reported = Application.internetReachability == NetworkReachability.NotReachable ? NETWORK_ERROR : error;
                EngineLoop.Post(() =>
                {
                    Debug.Log("PlayGameServices: sign-in failed " + reported);
                    GPGManager.RaiseAuthenticationFailed(reported);
                });
                return;
            }
            EngineLoop.Post(() =>
            {
                s_signedIn = true;
                Debug.Log("PlayGameServices: signed in " + LOCAL_PLAYER_ID);
                GPGManager.RaiseAuthenticationSucceeded(LOCAL_PLAYER_ID);
            });
        }

        public static bool isSignedIn()
        {
            Device();
            return s_signedIn;
        }

        public static void signOut()
        {
            Debug.Log("PlayGameServices.signOut");
            s_signedIn = false;
        }

        public static GPGPlayerInfo getLocalPlayerInfo()
        {
            // Always gives the fixed id "local-player" and name "Player" when signed in, where the
            // real plug-in gives the signed-in account's own id and name.
            return s_signedIn ? new GPGPlayerInfo(LOCAL_PLAYER_ID, LOCAL_PLAYER_NAME) : null;
        }

        public static void submitScore(string leaderboardId, long score, string scoreTag)
        {
            if (!s_signedIn)
            {
                EngineLoop.Post(() => GPGManager.RaiseSubmitScoreFailed(leaderboardId, NOT_SIGNED_IN));
                return;
            }
            long best;
            bool newBest = !s_bestScores.TryGetValue(leaderboardId, out best) || score > best;
            if (newBest)
            {
                s_bestScores[leaderboardId] = score;
            }
            Debug.Log("PlayGameServices.submitScore " + leaderboardId + " " + score + (newBest ? " (best)" : ""));
            Dictionary<string, object> report = new Dictionary<string, object>
            {
                { "leaderboardId", leaderboardId },
                { "playerId", LOCAL_PLAYER_ID },
                { "score", score },
                { "newBest", newBest }
            };
            EngineLoop.Post(() => GPGManager.RaiseSubmitScoreSucceeded(leaderboardId, report));
        }

        // The scores kept are recent, so every time scope holds the same rows: the local player's best and the others', highest first.
        public static void loadScoresForLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial, bool personalWindow)
        {
            if (!s_signedIn)
            {
                EngineLoop.Post(() => GPGManager.RaiseLoadScoresFailed(leaderboardId, NOT_SIGNED_IN));
                return;
            }
            List<GPGScore> scores = new List<GPGScore>();
            long best;
            if (s_bestScores.TryGetValue(leaderboardId, out best))
            {
                scores.Add(new GPGScore { playerId = LOCAL_PLAYER_ID, displayName = LOCAL_PLAYER_NAME, value = best, leaderboardId = leaderboardId });
            }
            foreach (GPGScore other in s_otherScores)
            {
                if (other.leaderboardId == leaderboardId)
                {
                    scores.Add(new GPGScore { playerId = other.playerId, displayName = other.displayName, value = other.value, leaderboardId = leaderboardId });
                }
            }
            scores.Sort((a, b) => b.value.CompareTo(a.value));
            List<string> listed = new List<string>();
            for (int i = 0; i < scores.Count; i++)
            {
                scores[i].rank = i + 1;
                listed.Add(scores[i].rank + ". " + scores[i].displayName + " " + scores[i].value);
            }
            Debug.Log("PlayGameServices.loadScoresForLeaderboard " + leaderboardId + " " + timeScope + ": " + string.Join(", ", listed));
            EngineLoop.Post(() => GPGManager.RaiseLoadScoresSucceeded(scores));
        }

        public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
        {
            if (!s_signedIn)
            {
                Debug.Log("PlayGameServices.unlockAchievement " + achievementId + " ignored: not signed in");
                return;
            }
            Debug.Log("PlayGameServices.unlockAchievement " + achievementId);
            if (!s_achievements.Contains(achievementId))
            {
                s_achievements.Add(achievementId);
            }
        }

        public static void incrementEvent(string eventId, int steps)
        {
            if (s_signedIn)
            {
                int count;
                s_eventCounts.TryGetValue(eventId, out count);
                s_eventCounts[eventId] = count + steps;
                Debug.Log("PlayGameServices.incrementEvent " + eventId + " " + steps);
            }
        }

        /// <summary>
        /// The show methods here only log (showAchievements also lists the unlocked ids); the real
        /// plug-in opens the Google Play Games screens.
        /// </summary>
        public static void showLeaderboard(string leaderboardId)
        {
            Debug.Log("PlayGameServices.showLeaderboard " + leaderboardId);
        }

        public static void showLeaderboards()
        {
            Debug.Log("PlayGameServices.showLeaderboards");
        }

        public static void showAchievements()
        {
            Debug.Log("PlayGameServices.showAchievements " + string.Join(", ", s_achievements));
        }

        public static void showQuestList()
        {
            Debug.Log("PlayGameServices.showQuestList");
        }
    }

    public class GPGManager : MonoBehaviour
    {
        public static event Action<string> authenticationSucceededEvent;
        public static event Action<string> authenticationFailedEvent;
        public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
        public static event Action<string, string> submitScoreFailedEvent;
        public static event Action<List<GPGScore>> loadScoresSucceededEvent;
        public static event Action<string, string> loadScoresFailedEvent;

        internal static void RaiseAuthenticationSucceeded(string playerId)
        {
            authenticationSucceededEvent?.Invoke(playerId);
        }

        internal static void RaiseAuthenticationFailed(string error)
        {
            authenticationFailedEvent?.Invoke(error);
        }

        internal static void RaiseSubmitScoreSucceeded(string leaderboardId, Dictionary<string, object> report)
        {
            submitScoreSucceededEvent?.Invoke(leaderboardId, report);
        }

        internal static void RaiseSubmitScoreFailed(string leaderboardId, string error)
        {
            submitScoreFailedEvent?.Invoke(leaderboardId, error);
        }

        internal static void RaiseLoadScoresSucceeded(List<GPGScore> scores)
        {
            loadScoresSucceededEvent?.Invoke(scores);
        }

        internal static void RaiseLoadScoresFailed(string leaderboardId, string error)
        {
            loadScoresFailedEvent?.Invoke(leaderboardId, error);
        }
    }

    public class GPGPlayerInfo
    {
        internal GPGPlayerInfo(string playerId, string name)
        {
            this.playerId = playerId;
            this.name = name;
        }

        public string playerId { get; }
        public string name { get; }
    }

    public class GPGScore
    {
        public string playerId;
        public string displayName;
        public long value;
        public int rank;
        public string leaderboardId;
    }
}
