// Stand-in for the game service wrapper GSC.GameServiceClass (sign-in, achievements,
// leaderboards): a sign-in service, not rebuilt. Never signed in; its calls do nothing but
// record what was asked.
using System.Collections.Generic;

namespace GSC
{
    public class GameServiceClass
    {
        public static GameServiceClass Instance { get; } = new GameServiceClass();
        public readonly List<string> Asked = new List<string>();

        public void Authenticate() { Asked.Add("Authenticate"); }
        public bool IsAuthenticated() { return false; }
        public bool IsAuthenticating() { return false; }
        public void ShowAchievementUI() { Asked.Add("ShowAchievementUI"); }
        public void ShowLeaderboardsUI(string id) { Asked.Add("ShowLeaderboardsUI " + id); }
        public void UnlockAchievement(string id, bool showPopUp) { Asked.Add("UnlockAchievement " + id); }
    }
}
