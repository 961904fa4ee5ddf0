using UnityEngine;
using System;

public class Utility : MonoBehaviour
{
	public static int GOBLER_REWARD_COOLDOWN_SECONDS = 30 * 60;

	public int GetGold()
	{
		return SecuredPlayerPrefs.GetInt("Gold", 0);
	}

	public void SetGold(int gold)
	{
		SecuredPlayerPrefs.SetInt("Gold", gold);
		SecuredPlayerPrefs.Save();
	}

	public int GetRemainSecondsCanGetGoblerReward()
	{
		DateTime lastTime;
		if (!DateTime.TryParse(SecuredPlayerPrefs.GetString("LastTimeGotGoblerReward", string.Empty), out lastTime))
			return 0;

		int passedSeconds = (int)(DateTime.Now - lastTime).TotalSeconds;
		return Math.Max(0, Math.Min(GOBLER_REWARD_COOLDOWN_SECONDS, GOBLER_REWARD_COOLDOWN_SECONDS - passedSeconds));
	}

	// the map mark of a room is the mark of its letter: A = 0, B = 1, ...
	public string GetMapMarkPNGName(string roomName)
	{
		if (roomName.Length < 1)
			return "0";
		return (roomName[0] - 'A').ToString("D2");
	}

	// the two rooms whose exits lead to the room that holds the trophy
	public void GetLastRoomABToFindTreasure(string trophyName, ref string mapA, ref string mapB)
	{
		string treasureRoom = InfiniteModeGameInfo.GetRoomNameByTrophyName(trophyName);
		string[] rooms = InfiniteModeGameInfo.GetRoomNamesLeadingTo(treasureRoom);
		mapA = rooms.Length > 0 ? rooms[0] : string.Empty;
		mapB = rooms.Length > 1 ? rooms[1] : mapA;
	}
}
