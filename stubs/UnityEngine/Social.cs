// Stand-in for UnityEngine.Social (Unity engine), written from the game's calls.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    // No social platform here: the user never signs in and every request fails at once.
    public static class Social
    {
        private static readonly ILocalUser user = new LocalUser();

        public static ILocalUser localUser => user;

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback?.Invoke(new IAchievement[0]);
        }

        public static void LoadScores(string leaderboardID, Action<IScore[]> callback)
        {
            callback?.Invoke(new IScore[0]);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public static void ShowAchievementsUI()
        {
        }

        public static void ShowLeaderboardUI()
        {
        }
    }
}
