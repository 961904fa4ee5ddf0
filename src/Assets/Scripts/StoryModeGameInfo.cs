/*
 * Holds the story mode's stage table and the state the scene reads for the stage in play: the map
 * grid, play-area bounds, start and hero cells, the monster lists and the quest items of the
 * current phase. Awake fills the star thresholds from the table once, and SetMapInfo lays a chosen
 * stage and resets the phase to 1. SetMonsterArr builds the monster lists at phase 1 and at later
 * phases only changes statuses in them, so it needs that first call. SetQuestItemArr and
 * UnMaskArea read the mapInfo and stage that SetMapInfo set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StoryModeGameInfo : MonoBehaviour
{
	public enum MONSTERSTATUS { Alive = 0, Dead = 1, WillBeDead = 2 }
	public enum QUESTITEMSTATUS { NOTCOLLECTED = 0, COLLECTED = 1 }

	/// <summary>
	/// Map size in cells; each stage's top plus its row count, and left plus its width, must stay
	/// within it, or MapRows.Lay throws IndexOutOfRangeException.
	/// </summary>
	public int MAX_X = 12;
	public int MAX_Y = 16;
	public int MAX_LEVEL = 10;

	bool bInitialized = false;
	/// <summary>
	/// Turns true only at the end of Awake, once the threshold tables are filled.
	/// </summary>
	public bool Initialized { get { return bInitialized; } }
	public bool IsMonsterArrFinished;

	public int chapter, level, phase;
	/// <summary>
	/// Number of distinct P&lt;n&gt; labels on the stage, set by SetMapInfo; e.g. stage 1-3 has two
	/// P1 cells and one P2, giving 2.
	/// </summary>
	public int clearLevelPhaseNumber;
	/// <summary>
	/// Inclusive bounds of the play area: the whole stage after SetMapInfo, then narrowed per phase
	/// by UnMaskArea when the stage lists areas.
	/// </summary>
	public int mapTopIdx, mapBottomIdx, mapLeftIdx, mapRightIdx;
	public POSITION charPos, startPos;
	/// <summary>
	/// Cells as laid from the stage rows, with monster cells turned into "."; quest item cells keep
	/// their P&lt;n&gt; label.
	/// </summary>
	public string[,] mapInfo;
	public string[,] minMovesInfo, minMovesInfoEasy;
	/// <summary>
	/// phaseCount holds how many cells carry each P&lt;n&gt; label and itemGetCount how many of
	/// them are collected, under the same keys.
	/// </summary>
	public Hashtable phaseCount = new Hashtable();
	public Hashtable itemGetCount = new Hashtable();
	public int[] stageGroundBlockInfo;

	/// <summary>
	/// The monster lists run in parallel: Y, X and status of one monster share an index, and the
	/// counts are copied from the list lengths.
	/// </summary>
	public int monsterACount, monsterBCount, monsterCCount;
	public List<int> monsterAArrX = new List<int>(), monsterAArrY = new List<int>();
	public List<int> monsterBArrX = new List<int>(), monsterBArrY = new List<int>();
	public List<int> monsterCArrX = new List<int>(), monsterCArrY = new List<int>();
	public List<MONSTERSTATUS> monsterAStatus = new List<MONSTERSTATUS>();
	public List<MONSTERSTATUS> monsterBStatus = new List<MONSTERSTATUS>();
	public List<MONSTERSTATUS> monsterCStatus = new List<MONSTERSTATUS>();
	public List<int> questItemArrX = new List<int>(), questItemArrY = new List<int>();
	public List<QUESTITEMSTATUS> questItemCollectedStatus = new List<QUESTITEMSTATUS>();

	StageData stage;

	// A stage: cells separated by spaces, placed at (top, left) of the map. S: start, P<n>: quest item of phase n,
	// B: stone, B<n>: stone from phase n, e: hole, a/b/c: monster A/B/C on the floor, a<n>/b<n>/c<n>: one that comes in
	// at phase n.
	// areas: the play area of each phase where the stage unmasks it ({ top, bottom, left, right }).
	class StageData
	{
		public int chapter, level, top, left, minMoves;
		/// <summary>
		/// Null leaves the bounds from SetMapInfo in place for every phase.
		/// </summary>
		public int[,] areas;
		public string[] rows;

		public StageData(int chapter, int level, int top, int left, int minMoves, int[,] areas, string[] rows)
		{
			this.chapter = chapter;
			this.level = level;
			this.top = top;
			this.left = left;
			this.minMoves = minMoves;
			this.areas = areas;
			this.rows = rows;
		}
	}

	/// <summary>
	/// Chapter 0 stages get no star thresholds in Awake, but SetMapInfo can still load them.
	/// </summary>
	static StageData[] stages = new StageData[] {
		new StageData(1, 1, 4, 2, 5, null, new string[] {
			". P5 . . . B .",
			". P4 B S . P3 .",
			". . . . . . .",
			". . . . . . .",
			". . . . . . .",
			". . . P1 B P2 .",
			". B . B . . .",
		}),
		new StageData(1, 2, 4, 2, 4, null, new string[] {
			". . . . . S .",
			". . B . . . .",
			". . P2 . . P3 B",
			". . . . . . .",
			". B . . . P1 .",
			". . . . . B .",
			". . . . . . .",
		}),
		new StageData(1, 3, 5, 3, 7, null, new string[] {
			"B . P1 B . B",
			". . . . B P2",
			"B . . . . .",
			". . B . . S",
			". . P1 . . .",
			". B . . . .",
		}),
		new StageData(1, 4, 5, 3, 10, null, new string[] {
			". S B P2 . .",
			"B . . . . .",
			". B . . . .",
			". . . B . .",
			". . . P1 . .",
			"B . B . B .",
		}),
		new StageData(1, 5, 3, 3, 11, null, new string[] {
			". b3 . B . P3",
			". B . . . .",
			". . . . B .",
			"B . . . . B",
			". B S . . .",
			"P1 . P2 . B .",
			"B B B B B B",
		}),
		new StageData(1, 6, 4, 3, 5, null, new string[] {
			". . . B . .",
			"P3 . . . . B",
			". . . . . B",
			". B . . . .",
			". B . S . .",
			". P2 B P1 . .",
			". . . B . B",
		}),
		new StageData(1, 7, 4, 2, 10, null, new string[] {
			". . . . . B P1",
			". . B . . S .",
			"P1 B . . . a .",
			". B . . . . B",
			"P2 . . B . . .",
			"B . . B . . .",
			". . . P3 B . .",
		}),
		new StageData(1, 8, 3, 2, 7, null, new string[] {
			"c c B B . . B",
			"B c . . B . P2",
			". . B . . . .",
			". . . . . . .",
			"B . . . . a .",
			". . . S B . .",
			". P1 . . P3 B .",
			"B B B B B B B",
		}),
		new StageData(1, 9, 4, 2, 12, null, new string[] {
			". B . . P2 . .",
			". . . B . P1 .",
			"P3 . . . . B .",
			"B . . . . . .",
			"B . . S P1 B .",
			". . . . . B B",
			"a . . . B . .",
		}),
		new StageData(1, 10, 3, 2, 13, null, new string[] {
			". . b . B B .",
			". . B . . . .",
			". . B . . . .",
			". . . a B . .",
			". . S . B . P2",
			". . . . B P2 B",
			". P1 . . P3 B .",
			"B B B B B B B",
		}),
		new StageData(2, 1, 4, 2, 12, null, new string[] {
			". B . . . e B .",
			"S . B . . . . B3",
			". . . B . . . .",
			". . . B . B a B2",
			"B a . . . . . e",
			". . B . P1 P2 B .",
			". . . P3 B . . .",
		}),
		new StageData(2, 2, 4, 2, 9, null, new string[] {
			"P4 . B . . B .",
			"B . . B . S P1",
			". . B B . . B2",
			"P3 B P2 . e . P3",
			". . . . . B3 .",
			". . . . . a .",
			"e . . P2 B2 B .",
		}),
		new StageData(2, 3, 3, 2, 10, null, new string[] {
			"c B . B . . P1 .",
			"B . B . . . . B",
			". . . . S . . .",
			". a . B2 . . . B",
			"B . . . . . . .",
			"a . B . . . . e",
			". . B B2 . B e P2",
			"B B B B B B B B",
		}),
		new StageData(2, 4, 4, 2, 9, null, new string[] {
			". . . . . . .",
			". . . . . . .",
			"B e B S a B B",
			". . . B . . .",
			"B . . . P1 . .",
			". e . P3 B P2 .",
			". . . . B2 . B",
		}),
		new StageData(2, 5, 3, 2, 15, null, new string[] {
			"P4 B . . B P1 . .",
			"P3 b . . . . . .",
			"B a . . . . . B",
			"a . . B B B4 . .",
			". B . . P2 . . B",
			". . S . . e e .",
			". B B2 B . P1 . .",
			"B B B B B B B B",
		}),
		new StageData(2, 6, 4, 2, 8, null, new string[] {
			"B . . e B . .",
			". B . . . B P2",
			". . . . . . .",
			"P1 . . . . . B",
			"S . B . . . .",
			". a . . . . B",
			"P1 . e B2 . B .",
		}),
		new StageData(2, 7, 3, 2, 10, null, new string[] {
			". . c . . . e .",
			"a . . B . a . B3",
			"B B . . . B . .",
			". . P3 . B P1 . .",
			"S . B . . P2 . .",
			". . . . . B2 e B",
			"B P2 . B . . B .",
			"B B B B B B B B",
		}),
		new StageData(2, 8, 4, 2, 12, null, new string[] {
			". . P1 . . B P3",
			". S . e . . P2",
			"P1 . . B . . B",
			"P4 B . . . . .",
			". B . . . . e",
			". B . B2 B . .",
			". . B a . . .",
		}),
		new StageData(2, 9, 3, 2, 6, null, new string[] {
			". P2 . . P1 B B B",
			". . e S . B . a",
			". . B b . B B a",
			". e . . . . . .",
			". . B2 . B B . .",
			". . . . . . B .",
			". . B2 . . . . .",
			"B B B B B B B B",
		}),
		new StageData(2, 10, 4, 2, 13, null, new string[] {
			". . . . . B B",
			". . . . a B3 .",
			". . P3 . B . .",
			". . e . . P2 B",
			"P1 B B . S . P1",
			"B . . . . . .",
			". . . B . e .",
		}),
		new StageData(3, 1, 4, 2, 8, new int[,] { { 5, 10, 3, 8 }, { 4, 11, 2, 9 }, { 4, 11, 2, 9 } }, new string[] {
			"B . . . B . . P2",
			"B . . . S P1 B .",
			". . . B . . . .",
			"B2 a e . e . . .",
			". . . . B3 . . B",
			"e B . . . P3 . B",
			". . . . B B P1 .",
			". . a . B . . .",
		}),
		new StageData(3, 2, 4, 2, 9, new int[,] { { 5, 10, 3, 8 }, { 4, 11, 2, 9 } }, new string[] {
			". . . B2 . . B .",
			". B e . . . P1 .",
			". . B a . . e .",
			"B B . B2 . . B .",
			". . . . a . P2 .",
			". S . . . . . B",
			"e . . . . B . .",
			"B . . . B B . .",
		}),
		new StageData(3, 3, 4, 2, 7, new int[,] { { 5, 10, 3, 8 }, { 4, 11, 2, 9 }, { 4, 11, 2, 9 } }, new string[] {
			"B3 . . . B . . .",
			"B . . P1 B . S .",
			". . . . e . . .",
			". . . . . . . B",
			"B . B . . e . .",
			". B2 . a . a . B",
			". . P2 B . B B .",
			". e . . . B P3 .",
		}),
		new StageData(3, 4, 4, 2, 8, new int[,] { { 5, 10, 3, 8 }, { 4, 11, 2, 9 } }, new string[] {
			". . . . . . . .",
			". . . . . . B .",
			". a S a . B B e",
			"B . e B2 B . . .",
			"B2 . . . . . . .",
			". B P1 . . P2 . B",
			"e P1 B B B B . .",
			". . . . . . . .",
		}),
		new StageData(3, 5, 4, 2, 13, new int[,] { { 5, 10, 3, 8 }, { 4, 11, 2, 9 }, { 4, 11, 2, 9 } }, new string[] {
			". . . . . B B .",
			". . . B . . . .",
			". . B . . . a a",
			". . P2 . B . . .",
			". B . . B2 P1 . B",
			"e . e . . B S B",
			"e . . . . B3 . P3",
			". B . . . . B .",
		}),
		new StageData(3, 6, 4, 2, 9, new int[,] { { 5, 10, 3, 8 }, { 4, 11, 2, 9 } }, new string[] {
			". B e B . . . .",
			". . . . . B S a",
			"B . . . . . . .",
			". . . B P1 . . B",
			"B B B2 e B . . a",
			"B2 . . . . . . B",
			"P2 . . . . . B .",
			". e . . . . . .",
		}),
		new StageData(3, 7, 4, 2, 11, new int[,] { { 5, 10, 3, 8 }, { 4, 11, 2, 9 }, { 4, 11, 2, 9 } }, new string[] {
			". B . . P3 . . .",
			"B B3 . . . . S B",
			"P2 . . . . . B .",
			". . . B . e . .",
			". . . . . a . B",
			"B . B2 . P1 . . .",
			". a . e B . . .",
			". B B . B . . e",
		}),
		new StageData(0, 1, 5, 2, 7, null, new string[] {
			"B . B B B . .",
			"P2 . . . . B .",
			". . . . e . .",
			". . . . . . .",
			". B . . S . .",
			". . P1 B B . .",
		}),
		new StageData(0, 2, 5, 2, 4, new int[,] { { 6, 9, 3, 7 }, { 5, 10, 2, 8 } }, new string[] {
			". . . . . B .",
			". . . B . P1 .",
			"B . e S B . .",
			". B . . B . .",
			". . . . P2 B .",
			". . . . . B .",
		}),
		new StageData(0, 3, 5, 2, 5, null, new string[] {
			". . P1 . . . B",
			". . B B . . S",
			"B e P2 . . . B",
			"B . . . B . .",
			"B . . . . . .",
			". . . . . . .",
		}),
		new StageData(0, 4, 5, 2, 5, null, new string[] {
			"B . B . . . B",
			". B . . . e .",
			". . . . P1 B .",
			"B . . . S . .",
			". . . . . P2 B",
			". . . . B . .",
		}),
		new StageData(0, 5, 5, 2, 6, null, new string[] {
			". . B . . . B",
			". . B S B . .",
			". e . . . . .",
			". . . . B . .",
			". . . B P1 . B",
			". . . P2 . B .",
		}),
	};

	void Awake()
	{
		// thresholds for the second and the third star, in the encoded form the scene decodes
		minMovesInfo = new string[27, 2];
		minMovesInfoEasy = new string[27, 2];
		stageGroundBlockInfo = new int[27];
		// Only chapters 1 and up fill the 27 slots: levels 1-10 of chapters 1 and 2 take indices
		// 0-19 and chapter 3's levels 1-7 take 20-26.
		foreach (StageData s in stages) {
			if (s.chapter < 1)
				continue;
			// E.g. chapter 2, level 4 gives (2 - 1) * 10 + 4 - 1 = 13.
			int stageIndex = (s.chapter - 1) * 10 + s.level - 1;
			// Column 0 allows three moves over the stage's minimum and column 1 the minimum
			// itself; the easy table allows five and one over.
			minMovesInfo[stageIndex, 0] = EncodeMoves(s.minMoves + 3, stageIndex);
			minMovesInfo[stageIndex, 1] = EncodeMoves(s.minMoves, stageIndex);
			minMovesInfoEasy[stageIndex, 0] = EncodeMoves(s.minMoves + 5, stageIndex);
			minMovesInfoEasy[stageIndex, 1] = EncodeMoves(s.minMoves + 1, stageIndex);
			// Equals the level number, since stageIndex % 10 is level - 1 for levels 1 to 10; e.g.
			// index 13 stores 4.
			stageGroundBlockInfo[stageIndex] = 1 + stageIndex % 10;
		}
		bInitialized = true;
	}

	string EncodeMoves(int moves, int stageIndex)
	{
		// An integer, a dot and a four-digit zero-padded integer; e.g. 8 moves at index 0 gives 8
		// + 7837 - 0 - 1 = 7844 and 0 * 7 + 13 = 13, so "7844.0013".
		return (moves + 7837 - stageIndex - 1).ToString() + "." + (stageIndex * 7 + 13).ToString("D4");
	}

	public void SetMapInfo(int ch, int lv)
	{
		chapter = ch;
		level = lv;
		phase = 1;
		// ch and lv must name a stage in the table: Array.Find returns null otherwise, and the
		// first use of stage below throws NullReferenceException.
		stage = System.Array.Find(stages, s => s.chapter == ch && s.level == lv);

		phaseCount.Clear();
		itemGetCount.Clear();
		mapInfo = MapRows.Lay(stage.rows, stage.top, stage.left, MAX_Y, MAX_X, (y, x, cell) => {
			// Monster cells (a, b or c, with or without a phase digit) become floor here, since
			// monsters are kept only in the lists SetMonsterArr fills; stones are upper-case B, so
			// they stay.
			if ("abc".Contains(cell.Substring(0, 1)))
				return ".";
			if (cell.Equals("S")) {
				startPos.Y = y;
				startPos.X = x;
			} else if (cell.Substring(0, 1).Equals("P")) {
				// Each cell with the same label adds one, so phaseCount["P1"] is 2 when two P1
				// cells exist, and itemGetCount starts at 0 for each label.
				phaseCount[cell] = (phaseCount.ContainsKey(cell) ? (int)phaseCount[cell] : 0) + 1;
				itemGetCount[cell] = 0;
			}
			return cell;
		});
		clearLevelPhaseNumber = phaseCount.Count;

		mapTopIdx = stage.top;
		// The stage's own extent; rows[0] sets the width, so every row is taken to have as many
		// cells as the first.
		mapBottomIdx = stage.top + stage.rows.Length - 1;
		mapLeftIdx = stage.left;
		mapRightIdx = stage.left + stage.rows[0].Split(' ').Length - 1;

		// The hero starts on the S cell; with no S cell startPos keeps its earlier value.
		charPos = startPos;
	}

	public void SetPhase(int p)
	{
		// Sets the phase only; bounds, monsters and quest items change when UnMaskArea,
		// SetMonsterArr and SetQuestItemArr are called after it.
		phase = p;
	}

	public void UnMaskAreaForChapter3(bool revival)
	{
		UnMaskArea();
	}

	public void UnMaskAreaForBonusStage(bool revival)
	{
		UnMaskArea();
	}

	void UnMaskArea()
	{
		if (stage.areas == null)
			return;
		// A phase past the last listed area keeps the last one; e.g. stage 3-2 lists two areas, so
		// phase 3 uses index min(3, 2) - 1 = 1, rows 4-11 and columns 2-9.
		int idx = System.Math.Min(phase, stage.areas.GetLength(0)) - 1;
		mapTopIdx = stage.areas[idx, 0];
		mapBottomIdx = stage.areas[idx, 1];
		mapLeftIdx = stage.areas[idx, 2];
		mapRightIdx = stage.areas[idx, 3];
	}

	public void SetMonsterArr(bool revival)
	{
		// On revival the lists keep the positions and statuses they already hold.
		if (revival)
			return;

		SetMonsters("a", monsterAArrY, monsterAArrX, monsterAStatus);
		SetMonsters("b", monsterBArrY, monsterBArrX, monsterBStatus);
		SetMonsters("c", monsterCArrY, monsterCArrX, monsterCStatus);
		monsterACount = monsterAArrY.Count;
		monsterBCount = monsterBArrY.Count;
		monsterCCount = monsterCArrY.Count;
	}

	// all the monsters at phase 1, those that come in later not there yet; at a later phase, its monsters come in
	void SetMonsters(string code, List<int> arrY, List<int> arrX, List<MONSTERSTATUS> status)
	{
		// Only phase 1 rebuilds the lists; a later phase relies on the lists built then.
		if (phase == 1) {
			arrY.Clear();
			arrX.Clear();
			status.Clear();
		}
		// i counts the cells of this code in the row-by-row order MapRows.Lay visits them, the
		// same order that built the lists, so i is the list index of the current cell.
		int i = 0;
		// Lay's result is discarded; it serves only to visit every stage cell with its map
		// position.
		MapRows.Lay(stage.rows, stage.top, stage.left, MAX_Y, MAX_X, (y, x, cell) => {
			if (cell.StartsWith(code)) {
				// A bare letter means phase 1 and a digit gives the phase: "b3" is listed at phase
				// 1 as Dead and becomes Alive when SetMonsters runs at phase 3.
				int from = (cell.Length > 1) ? int.Parse(cell.Substring(1)) : 1;
				if (phase == 1) {
					arrY.Add(y);
					arrX.Add(x);
					status.Add(from > 1 ? MONSTERSTATUS.Dead : MONSTERSTATUS.Alive);
				} else if (from == phase) {
					// Only statuses change at later phases; monsters coming in at other phases
					// keep theirs.
					status[i] = MONSTERSTATUS.Alive;
				}
				i++;
			}
			return cell;
		});
	}

	public void SetQuestItemArr()
	{
		questItemArrY.Clear();
		questItemArrX.Clear();
		questItemCollectedStatus.Clear();
		for (int y = 0; y < MAX_Y; y++) {
			for (int x = 0; x < MAX_X; x++) {
				if (mapInfo[y, x].Equals("P" + phase)) {
					questItemArrY.Add(y);
					questItemArrX.Add(x);
					questItemCollectedStatus.Add(QUESTITEMSTATUS.NOTCOLLECTED);
				}
			}
		}
		itemGetCount["P" + phase] = 0;
	}
}
