using UnityEngine;
using System.Collections.Generic;

public class InfiniteModeGameInfo : MonoBehaviour
{
	public enum MONSTERSTATUS { Alive = 0, Moving = 0, Dead = 1, WillBeDead = 2 }
	public enum GOBLINSHOPITEM { MapPiece = 0, Life, Sword, Scroll, Portal }
	public enum LEVELCOMPLETE { TrophyEnding = 0, NonTrophyEnding = 1 }

	public struct MAPPIECEINFO
	{
		public string mapA;
		public string mapB;
	}

	public int MAX_X = 12;
	public int MAX_Y = 16;

	bool bInitialized = false;
	public bool Initialized { get { return bInitialized; } }
	public bool IsMonsterArrFinished;
	public bool bSetMapInfoFinished;

	public int phase = 1;
	public int mapTopIdx, mapBottomIdx, mapLeftIdx, mapRightIdx;
	public POSITION charPos, startPos, goblinPos, trophyPos, exitARoomPos, exitBRoomPos;
	public string[,] mapInfo;
	public string[,] stoneInfo;
	public string roomName = "A1";
	public string roomNameBefore = string.Empty;
	public string exitARoomName, exitBRoomName;
	public string trophyStr = string.Empty;
	public LEVELCOMPLETE levelCompleteCondition;
	public MAPPIECEINFO mapPieceInfo;

	public int goblinCount;
	public string goblinShopItemPrice = "100";
	public GOBLINSHOPITEM leftItem, rightItem;

	public int monsterACount, monsterBCount, monsterCCount;
	public List<int> monsterAArrX = new List<int>(), monsterAArrY = new List<int>();
	public List<int> monsterBArrX = new List<int>(), monsterBArrY = new List<int>();
	public List<int> monsterCArrX = new List<int>(), monsterCArrY = new List<int>();
	public List<MONSTERSTATUS> monsterAStatus = new List<MONSTERSTATUS>();
	public List<MONSTERSTATUS> monsterBStatus = new List<MONSTERSTATUS>();
	public List<MONSTERSTATUS> monsterCStatus = new List<MONSTERSTATUS>();

	// A room: cells separated by spaces, placed at (top, left) of the map. S: start, B: stone, e: hole,
	// J: chest, G: gobler, RA / RB: the doors to exit rooms A and B, T: the gem chest, N: the episode chest,
	// a/b/c: monster A/B/C on the floor.
	class RoomData
	{
		public string name, exitA, exitB, trophy;
		public int top, left;
		public string[] rows;

		public RoomData(string name, string exitA, string exitB, string trophy, int top, int left, string[] rows)
		{
			this.name = name;
			this.exitA = exitA;
			this.exitB = exitB;
			this.trophy = trophy;
			this.top = top;
			this.left = left;
			this.rows = rows;
		}
	}

	static RoomData[] rooms = new RoomData[] {
		new RoomData("A1", "A2", "", "", 4, 2, new string[] {
			"B B B B B B B",
			"B S . . a . B",
			"B . . . . . B",
			"B . . . . J B",
			"B . . . . B B",
			"B RA . . . . B",
			"B B B B B B B",
		}),
		new RoomData("A2", "A3", "B3", "", 4, 2, new string[] {
			"B B B B B B B",
			"B S . . . G B",
			"B . . . . . B",
			"B . . . . a B",
			"B . . . . . B",
			"B RA . . . RB B",
			"B B B B B B B",
		}),
		new RoomData("A3", "A4", "B4", "", 4, 2, new string[] {
			"B B B B B B B",
			"B S . . . . B",
			"B . . . . . B",
			"B . . . . . B",
			"B . . . . b B",
			"B RA . . . RB B",
			"B B B B B B B",
		}),
		new RoomData("B3", "B4", "A4", "", 4, 2, new string[] {
			"B B B B B B B",
			"B S . . . . B",
			"B . . . . . B",
			"B . . c . . B",
			"B . . . . . B",
			"B RA . . . RB B",
			"B B B B B B B",
		}),
		new RoomData("A4", "", "", "tr1", 5, 3, new string[] {
			"B B B B B",
			"B S . T B",
			"B . . . B",
			"B B B B B",
		}),
		new RoomData("B4", "", "", "ev1", 5, 3, new string[] {
			"B B B B B",
			"B S . N B",
			"B . . . B",
			"B B B B B",
		}),
	};

	void Awake()
	{
		bInitialized = true;
	}

	public void SetMapInfo(string name)
	{
		bSetMapInfoFinished = false;

		RoomData room = System.Array.Find(rooms, r => r.name.Equals(name));
		roomName = room.name;
		exitARoomName = room.exitA;
		exitBRoomName = room.exitB;
		trophyStr = room.trophy;
		levelCompleteCondition = trophyStr.StartsWith("ev") ? LEVELCOMPLETE.NonTrophyEnding : LEVELCOMPLETE.TrophyEnding;
		mapPieceInfo.mapA = GetTrophyNames()[0];
		mapPieceInfo.mapB = GetTrophyNames()[GetTrophyNames().Length - 1];

		goblinCount = 0;
		goblinPos = exitARoomPos = exitBRoomPos = trophyPos = NoWhere();
		monsterAArrY.Clear(); monsterAArrX.Clear(); monsterAStatus.Clear();
		monsterBArrY.Clear(); monsterBArrX.Clear(); monsterBStatus.Clear();
		monsterCArrY.Clear(); monsterCArrX.Clear(); monsterCStatus.Clear();

		mapInfo = MapRows.Lay(room.rows, room.top, room.left, MAX_Y, MAX_X, (y, x, cell) => {
			POSITION pos;
			pos.Y = y;
			pos.X = x;
			if (cell.Equals("S")) { startPos = pos; return "."; }
			if (cell.Equals("G")) { goblinPos = pos; goblinCount = 1; }
			else if (cell.Equals("RA")) exitARoomPos = pos;
			else if (cell.Equals("RB")) exitBRoomPos = pos;
			else if (cell.Equals("T") || cell.Equals("N")) trophyPos = pos;
			else if (cell.Equals("a")) { AddMonster(monsterAArrY, monsterAArrX, monsterAStatus, pos); return "."; }
			else if (cell.Equals("b")) { AddMonster(monsterBArrY, monsterBArrX, monsterBStatus, pos); return "."; }
			else if (cell.Equals("c")) { AddMonster(monsterCArrY, monsterCArrX, monsterCStatus, pos); return "."; }
			return cell;
		});
		stoneInfo = (string[,])mapInfo.Clone();

		monsterACount = monsterAArrY.Count;
		monsterBCount = monsterBArrY.Count;
		monsterCCount = monsterCArrY.Count;

		mapTopIdx = room.top;
		mapBottomIdx = room.top + room.rows.Length - 1;
		mapLeftIdx = room.left;
		mapRightIdx = room.left + room.rows[0].Split(' ').Length - 1;
		charPos = startPos;

		SecuredPlayerPrefs.SetString("InfiniteRoomName", roomName);
		SecuredPlayerPrefs.Save();

		bSetMapInfoFinished = true;
	}

	POSITION NoWhere()
	{
		POSITION pos;
		pos.Y = -1;
		pos.X = -1;
		return pos;
	}

	void AddMonster(List<int> arrY, List<int> arrX, List<MONSTERSTATUS> status, POSITION pos)
	{
		arrY.Add(pos.Y);
		arrX.Add(pos.X);
		status.Add(MONSTERSTATUS.Alive);
	}

	// 0: not got, 1: got, 2: its map piece is known
	public int CheckTreasureGotByTrophyName(string trophyName)
	{
		int trophyNum = int.Parse(trophyName.Substring(2, trophyName.Length - 2));
		return int.Parse(SecuredPlayerPrefs.GetString("GotTrophy", "0000000000000000000000000000000").Substring(trophyNum - 1, 1));
	}

	public bool AllTreasureFoundOrMapPieceGot()
	{
		return System.Array.TrueForAll(GetTrophyNames(), t => CheckTreasureGotByTrophyName(t) != 0);
	}

	public string GetRandomMapPieceTrophyStr()
	{
		string[] notGot = System.Array.FindAll(GetTrophyNames(), t => CheckTreasureGotByTrophyName(t) == 0);
		return notGot.Length > 0 ? notGot[Random.Range(0, notGot.Length)] : mapPieceInfo.mapA;
	}

	static string[] GetTrophyNames()
	{
		return System.Array.ConvertAll(System.Array.FindAll(rooms, r => r.trophy.StartsWith("tr")), r => r.trophy);
	}

	public static string GetRoomNameByTrophyName(string trophyName)
	{
		RoomData room = System.Array.Find(rooms, r => r.trophy.Equals(trophyName));
		return room == null ? string.Empty : room.name;
	}

	public static string[] GetRoomNamesLeadingTo(string name)
	{
		return System.Array.ConvertAll(System.Array.FindAll(rooms, r => r.exitA.Equals(name) || r.exitB.Equals(name)), r => r.name);
	}
}
