/*
 * Thin wrapper over Unity's Social API for the local player. ConfigureGameCenter starts
 * authentication and logs the outcome, and HasAuthenticated reads the local user's current state.
 * The report and show methods pass achievement progress, scores and the native achievement and
 * leaderboard UI straight through. The first instance to wake becomes Instance; later ones stay
 * alive but are never referenced.
 */
using TorvaRa;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SocialManager : MonoBehaviour {
    public static SocialManager Instance {
        get;
        private set;
    }

    private void Awake() {
        // singleton reference
        if (Instance != null) {
            return;
        } else {
            Instance = this;
        }
    }

    public bool HasAuthenticated {
        get {
            return Social.localUser.authenticated;
        }
    }

    public void ConfigureGameCenter() {
        // Authentication is asynchronous and ProcessAuthentication runs later with the result, so
        // HasAuthenticated can still be false right after this call returns.
        Social.localUser.Authenticate(ProcessAuthentication);
    }

    private void ProcessAuthentication(bool success) {
        if (success) {
            MKLog.Log("Authentication successful");
        } else {
            MKLog.Log("Authentication failed");
        }
    }

    private void LoadFriends() {
        Social.localUser.LoadFriends((success) => {
        });
    }

    private void LoadAchievements() {
        Social.LoadAchievements(achievements => {
            if (achievements.Length == 0) {
                MKLog.Log("No achievements found");
            }
        });
    }

    private void LoadScores(string leaderboardId) {
        Social.LoadScores(leaderboardId, scores => {
        });
    }

    public void ReportProgress(string achievementId, double progress) {
        Social.ReportProgress(achievementId, progress, success => {
        });
    }

    public void ReportScore(long score, string leaderboardId) {
        Social.ReportScore(score, leaderboardId, success => {
        });
    }

    public void ShowAchievements() {
        Social.ShowAchievementsUI();
    }

    public void ShowLeaderboard() {
        Social.ShowLeaderboardUI();
    }

    public void ConfigureFacebook() {
    }
}
