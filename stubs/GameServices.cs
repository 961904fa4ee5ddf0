// Stand-in for the game service wrapper GSC.GameServiceClass (sign-in, achievements,
// leaderboards): a sign-in service, not rebuilt. Never signed in; its calls do nothing but
// print what was asked, as the host prints a URL the game opens.
using UnityEngine;

namespace GSC
{
    public class GameServiceClass
    {
        public static GameServiceClass Instance { get; } = new GameServiceClass();

        public void Authenticate() { Engine.Say("game service: sign in"); }
        public bool IsAuthenticated() { return false; }
        public bool IsAuthenticating() { return false; }
        public void ShowAchievementUI() { Engine.Say("game service: achievements"); }
        public void ShowLeaderboardsUI(string id) { Engine.Say("game service: leaderboard " + id); }
        public void UnlockAchievement(string id, bool showPopUp) { Engine.Say("game service: unlock achievement " + id); }
    }
}
