/*
 * Slides every alive MonsterC across the map in one direction, resolves their landing cells, and
 * handles phase clear, level change, reward saving and a few menu and input hooks for
 * InfiniteModeScene. A MoveMonster* method picks each monster's target cell and starts
 * MoveMonsterToNewPosition, which moves one cell per coroutine call and chains a new call for the
 * next cell. The chain ends in either a stop animation or an infinite-loop death, and both paths
 * go through ProcessStoppedOrInfiniteMovedMonsterCCR. That coroutine merges monsters sharing a
 * cell. The shared flags isMonsterCMoving, isProcessingMonsterC and bDoFrameAnimation coordinate
 * these coroutines with the rest of the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;

public partial class InfiniteModeScene : MonoBehaviour
{
	/// <summary>
	/// Moves monster monIdx exactly one cell per call, then either ends the chain or starts itself
	/// again with the updated position. Origin is the cell the move began from; target is ignored
	/// when isInfiniteMove is true, so an unblocked monster keeps wrapping until it has come back
	/// to its origin twice.
	/// </summary>
	IEnumerator MoveMonsterToNewPosition(int monIdx, int originPosX, int originPosY, int curPosX, int curPosY, int targetPosX, int targetPosY, DIRECTION dir, bool isInfiniteMove = false)
	{
		// Stays true through the whole chain of calls; it is cleared only in
		// MonsterCStopAnimationCR or in the infinite-loop branch of
		// ProcessStoppedOrInfiniteMovedMonsterCCR.
		isMonsterCMoving[monIdx] = true;

		// With smoothnessValue 3 this is 0.1 / 2 / 3, about 0.017 s; with 1 it is 0.1 s, and the
		// step loop below then runs zero times.
		float delay = (smoothnessValue > 1) ? 0.1f / (smoothnessValue - 1) / smoothnessValue : 0.1f / smoothnessValue;

		yield return new WaitForSeconds(delay);

		// Reaching the target is checked before moving, so a monster whose target is its own cell
		// only waits this delay and then plays the stop animation.
		if (!isInfiniteMove && curPosY == targetPosY && curPosX == targetPosX)
		{
			StartCoroutine(DoMonsterCStopAnimation(monIdx, dir));
			yield break;
		}
		// Captured before the index changes so the interpolation below starts from the old cell's
		// on-screen position.
		Vector3	currentPosV3 = GetPositionByGameMapIndex(curPosY, curPosX);
		switch (dir)
		{
		case DIRECTION.Up:
			--curPosY;
			break;
		case DIRECTION.Down:
			++curPosY;
			break;
		case DIRECTION.Left:
			--curPosX;
			// Left resets the rotation and Right turns the image 180 degrees about Y, mirroring
			// the sprite to face the move.
			monsterCImages[monIdx].transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			break;
		case DIRECTION.Right:
			++curPosX;
			monsterCImages[monIdx].transform.localEulerAngles = new Vector3(0f, 180f, 0f);
			break;
		}
		//↑ : -y →, → : +x →
		curPosY = (curPosY < gameInfo.mapTopIdx) ? gameInfo.mapBottomIdx : curPosY;
		// Wraps past an edge to the opposite edge, so a monster at mapTopIdx moving Up lands on
		// mapBottomIdx.
		curPosY = (curPosY > gameInfo.mapBottomIdx) ? gameInfo.mapTopIdx : curPosY;
		curPosX = (curPosX < gameInfo.mapLeftIdx) ? gameInfo.mapRightIdx : curPosX;
		curPosX = (curPosX > gameInfo.mapRightIdx) ? gameInfo.mapLeftIdx : curPosX;

		// The stored position is updated before the visual move, so a process that reads
		// monsterCArrY/X sees the new cell right away.
		gameInfo.monsterCArrY[monIdx] = curPosY;
		gameInfo.monsterCArrX[monIdx] = curPosX;

		// A monster on an "e" cell is drawn with the transparent sprite and becomes visible again
		// once it leaves the cell.
		if (gameInfo.mapInfo[curPosY, curPosX].Equals("e"))
		{
			isMonsterCMovingOnEmpty[monIdx] = true;
		}
		else
		{
			isMonsterCMovingOnEmpty[monIdx] = false;
		}
		
		if (isMonsterCMovingOnEmpty[monIdx])
		{
			monsterCImages[monIdx].sprite = objSprites.sprAlpha;
		}
		else
		{
			monsterCImages[monIdx].sprite = objSprites.sprMonsterC[monsterCAnimationIdx];
		}

		// Only the axis of travel is overwritten in the loop; the other coordinate keeps the value
		// of the new cell.
		Vector3	targetPosV3 = GetPositionByGameMapIndex(curPosY, curPosX);
		int	smoothMovingIdx = 0;
		// With smoothnessValue 3 the image is drawn 18 and then 36 units from the old position,
		// 0.1 / 3 s apart, before the snap below.
		while (smoothMovingIdx < (smoothnessValue - 1))
		{
			++smoothMovingIdx;
			switch (dir)
			{
			case DIRECTION.Up:
				targetPosV3.y = currentPosV3.y + (54f / smoothnessValue) * smoothMovingIdx;
				break;
			case DIRECTION.Down:
				targetPosV3.y = currentPosV3.y - (54f / smoothnessValue) * smoothMovingIdx;
				break;
			case DIRECTION.Left:
				targetPosV3.x = currentPosV3.x - (54f / smoothnessValue) * smoothMovingIdx;
				break;
			case DIRECTION.Right:
				targetPosV3.x = currentPosV3.x + (54f / smoothnessValue) * smoothMovingIdx;
				break;
			}
			monsterCImages[monIdx].transform.localPosition = targetPosV3;
			// The infinite-loop marker follows the monster, 45 units above it.
			monsterCInfiniteImage[monIdx].transform.localPosition = new Vector3(targetPosV3.x, targetPosV3.y + 45f);
			yield return new WaitForSeconds(0.1f / smoothnessValue);
		}
		// Snapping to the exact cell position clears any rounding left by the interpolation and
		// also covers edge wraps, where interpolating would run off the screen.
		targetPosV3 = GetPositionByGameMapIndex(curPosY, curPosX);
		monsterCImages[monIdx].transform.localPosition = targetPosV3;
		monsterCInfiniteImage[monIdx].transform.localPosition = new Vector3(targetPosV3.x, targetPosV3.y + 45f);
		// When the cell below starts with "B" and is inside the map, a mask with the stone sprite
		// is placed over the monster's lower part; otherwise both mask images are transparent.
		if (gameInfo.monsterCArrY[monIdx] < gameInfo.mapBottomIdx && gameInfo.mapInfo[gameInfo.monsterCArrY[monIdx] + 1, gameInfo.monsterCArrX[monIdx]].Equals("B"))
		{
			monsterCLowerMaskImageParent[monIdx].sprite = objSprites.sprWhiteMask;
			monsterCLowerMaskImage[monIdx].sprite = sprStone;
		}
		else
		{
			monsterCLowerMaskImageParent[monIdx].sprite = objSprites.sprAlpha;
			monsterCLowerMaskImage[monIdx].sprite = objSprites.sprAlpha;
		}
		monsterCLowerMaskImageParent[monIdx].transform.localPosition = GetPositionByGameMapIndex(curPosY + 1, curPosX);
		monsterCLowerMaskImageParent[monIdx].transform.localPosition += new Vector3(0f, 26f, 0f);

		// Each pass through the origin raises the loop count and shows the infinity marker. The
		// second pass marks the monster WillBeDead, and processing then removes it instead of
		// stopping it.
		if (curPosX == originPosX && curPosY == originPosY)
		{
			++(monsterCInfiniteLoopCount[monIdx]);
			monsterCInfiniteImage[monIdx].sprite = objSprites.sprInfinite;
			if (monsterCInfiniteLoopCount[monIdx] >= 2)
			{
				gameInfo.monsterCStatus[monIdx] = InfiniteModeGameInfo.MONSTERSTATUS.WillBeDead;
				ProcessStoppedOrInfiniteMovedMonsterC(dir, monIdx);
			}
			else
			{
				StartCoroutine(MoveMonsterToNewPosition(monIdx, originPosX, originPosY, curPosX, curPosY, targetPosX, targetPosY, dir, isInfiniteMove));
			}
		}
		else
		{
			StartCoroutine(MoveMonsterToNewPosition(monIdx, originPosX, originPosY, curPosX, curPosY, targetPosX, targetPosY, dir, isInfiniteMove));
		}
	}

	/// <summary>
	/// Wrapper so that non-coroutine code and the stop animation can start the processing
	/// coroutine.
	/// </summary>
	void ProcessStoppedOrInfiniteMovedMonsterC(DIRECTION dir, int monIdx)
	{
		StartCoroutine(ProcessStoppedOrInfiniteMovedMonsterCCR(dir, monIdx));
	}

	/// <summary>
	/// Runs after any monster stops or finishes an infinite loop, serialized through
	/// isProcessingMonsterC. Because coroutines run on Unity's main thread, the wait loop and the
	/// flag being set with no yield between them act as a simple lock.
	/// </summary>
	IEnumerator ProcessStoppedOrInfiniteMovedMonsterCCR(DIRECTION dir, int monIdx)
	{
		while (isProcessingMonsterC)
		{
			yield return new WaitForSeconds(0f);
		}

		// Merging waits for all MonsterB moves, so positions are not compared while those are
		// still changing.
		while (!IsAllMonsterBMovingFinished())
		{
			yield return new WaitForSeconds(0f);
		}
		isProcessingMonsterC = true;

		// Frame animation is paused while statuses and sprites are being changed, and resumed at
		// the end.
		bDoFrameAnimation = false;
		ArrayList	monsterYX = new ArrayList();
		ArrayList	monsterYXIdx = new ArrayList();

		// An infinite-looping monster is only removed here; no merge check runs for it in this
		// pass.
		if ((gameInfo.monsterCStatus[monIdx]) == InfiniteModeGameInfo.MONSTERSTATUS.WillBeDead)     /* In case of Infinite Loop */
		{
			gameInfo.monsterCStatus[monIdx] = InfiniteModeGameInfo.MONSTERSTATUS.Dead;
			monsterCImages[monIdx].sprite = objSprites.sprAlpha;
			monsterCInfiniteImage[monIdx].sprite = objSprites.sprAlpha;
			isMonsterCMoving[monIdx] = false;
		}
		else
		{
			// Rebuilds the occupied-cell list from scratch each pass, and skips dead monsters and
			// monsters that are still moving, so merges happen only between monsters that have
			// settled.
			for (int monArrIdx = 0; monArrIdx < gameInfo.monsterCArrY.Count; ++monArrIdx)
			{
				if (gameInfo.monsterCStatus[monArrIdx] != InfiniteModeGameInfo.MONSTERSTATUS.Alive)
				{
					continue;
				}
				if (isMonsterCMoving[monArrIdx])
				{
					continue;
				}
				int	yPos = gameInfo.monsterCArrY[monArrIdx];
				int	xPos = gameInfo.monsterCArrX[monArrIdx];

				// Builds the cell key from two-digit row and column, so y 3 and x 12 give "0312".
				// monsterYX and monsterYXIdx stay parallel: the same position in each holds a key
				// and the index of the monster kept there.
				string	posYX = yPos.ToString("D2") + xPos.ToString("D2");
				if (monsterYX.Contains(posYX))
				{
					// The monster found first at a cell survives; each later one on that cell is
					// marked Dead and hidden.
					int sameCellIdx = monsterYX.IndexOf(posYX);
					gameInfo.monsterCStatus[monArrIdx] = InfiniteModeGameInfo.MONSTERSTATUS.Dead;
					monsterCImages[monArrIdx].sprite = objSprites.sprAlpha;
					efManager.PlayEffect(EF.Effect.MonsterCUnited);
					// The survivor takes the larger of the two scales times 1.2, capped at 1.7.
					// Two monsters at 1.0 give 1.2; with 1.5 the result is 1.8, which is capped to
					// 1.7.
					float scaleValue = monsterCImages[monArrIdx].transform.localScale.x > monsterCImages[(int)monsterYXIdx[sameCellIdx]].transform.localScale.x ? monsterCImages[monArrIdx].transform.localScale.x : monsterCImages[(int)monsterYXIdx[sameCellIdx]].transform.localScale.x;
					scaleValue *= 1.2f;
					if (scaleValue > 1.7f)
					{
						scaleValue = 1.7f;
					}
					monsterCImages[(int)monsterYXIdx[sameCellIdx]].transform.localScale = new Vector3(scaleValue, scaleValue, scaleValue);
				}
				else
				{
					monsterYX.Add(posYX);
					monsterYXIdx.Add(monArrIdx);
				}
			}
			// The monster that triggered processing is released last, after the merge scan.
			isMonsterCMoving[monIdx] = false;
		}
		bDoFrameAnimation = true;
		isProcessingMonsterC = false;
	}

	#region MonsterC Moving Function

	/// <summary>
	/// Resets loop counts and moving flags, then starts an upward move for every alive monster.
	/// Each monster's target is the first cell, scanning up from its own row, that fails
	/// CanMonsterCMoveTo.
	/// </summary>
	void MoveMonsterUp()
	{
		for (int idx = 0; idx < gameInfo.monsterCCount; ++idx)
		{
			monsterCInfiniteLoopCount[idx] = 0;
			isMonsterCMoving[idx] = false;
		}
		int curPosY = 0;
		int curPosX = 0;
		int	stoppedPosY = 0;
		int monsterIdx = -1;

		for (int idx = 0; idx < gameInfo.monsterCArrY.Count; ++idx)
		{
			if (gameInfo.monsterCStatus[idx] != InfiniteModeGameInfo.MONSTERSTATUS.Alive)
			{
				continue;
			}
			curPosY = gameInfo.monsterCArrY[idx];
			curPosX = gameInfo.monsterCArrX[idx];
			monsterIdx = idx;

			bool	stoppedInThisMap = false;
			//Up
			for (int idxY = curPosY; idxY >= gameInfo.mapTopIdx; --idxY)
			{
				if (!CanMonsterCMoveTo(idxY, curPosX))
				{
					stoppedPosY = idxY;
					stoppedInThisMap = true;
					break;
				}
			}

			//Round Turn
			if (!stoppedInThisMap)
			{
				// When nothing blocks above, the scan wraps and continues from the bottom row up
				// to just below the monster. If that also finds nothing, the move runs as an
				// infinite move and stoppedPosY is ignored.
				for (int idxY = gameInfo.mapBottomIdx; idxY > curPosY; --idxY)
				{
					if (!CanMonsterCMoveTo(idxY, curPosX))
					{
						stoppedPosY = idxY;
						stoppedInThisMap = true;
						break;
					}
				}
			}

			//Check if B is on Stoped Position 
			if (stoppedInThisMap && IsStoneOnPosYX(stoppedPosY, curPosX))
			{
				// A cell starting with "B" is not entered, so the target steps back one cell
				// against the move, wrapping from bottom to top. Example: monster at row 5,
				// blocker "B" at row 2, so the target becomes row 3.
				stoppedPosY = ((stoppedPosY == gameInfo.mapBottomIdx) ? gameInfo.mapTopIdx : stoppedPosY + 1);
			}
			// The target keeps stepping back while it is an "e" cell, so a monster never ends its
			// move on one.
			while (stoppedInThisMap && gameInfo.mapInfo[stoppedPosY, curPosX].Equals("e"))
			{
				stoppedPosY = ((stoppedPosY == gameInfo.mapBottomIdx) ? gameInfo.mapTopIdx : stoppedPosY + 1);
			}
			// Origin and current position are both the starting cell; the last argument turns on
			// infinite movement when no blocker was found.
			StartCoroutine(MoveMonsterToNewPosition(monsterIdx, curPosX, curPosY, curPosX, curPosY, curPosX, stoppedPosY, DIRECTION.Up, !stoppedInThisMap));
		}
	}

	/// <summary>
	/// Mirror of MoveMonsterUp: it scans downward, wraps from the top row, and steps back upward
	/// off a "B" or "e" target.
	/// </summary>
	void MoveMonsterDown()
	{
		for (int idx = 0; idx < gameInfo.monsterCCount; ++idx)
		{
			monsterCInfiniteLoopCount[idx] = 0;
			isMonsterCMoving[idx] = false;
		}
		int curPosY = 0;
		int curPosX = 0;
		int	stoppedPosY = 0;
		int monsterIdx = -1;

		for (int idx = 0; idx < gameInfo.monsterCArrY.Count; ++idx)
		{
			if (gameInfo.monsterCStatus[idx] != InfiniteModeGameInfo.MONSTERSTATUS.Alive)
			{
				continue;
			}
			curPosY = gameInfo.monsterCArrY[idx];
			curPosX = gameInfo.monsterCArrX[idx];
			monsterIdx = idx;

			bool	stoppedInThisMap = false;
			//Down
			for (int idxY = curPosY; idxY <= gameInfo.mapBottomIdx; ++idxY)
			{
				if (!CanMonsterCMoveTo(idxY, curPosX))
				{
					stoppedPosY = idxY;
					stoppedInThisMap = true;
					break;
				}
			}

			//Round Turn
			if (!stoppedInThisMap)
			{
				// Wrapped scan, from the top row down to just above the monster.
				for (int idxY = gameInfo.mapTopIdx; idxY < curPosY; ++idxY)
				{
					if (!CanMonsterCMoveTo(idxY, curPosX))
					{
						stoppedPosY = idxY;
						stoppedInThisMap = true;
						break;
					}
				}
			}

			//Check if B is on Stoped Position 
			if (stoppedInThisMap && IsStoneOnPosYX(stoppedPosY, curPosX))
			{
				// Steps back one row upward, wrapping from mapTopIdx to mapBottomIdx.
				stoppedPosY = ((stoppedPosY == gameInfo.mapTopIdx) ? gameInfo.mapBottomIdx : stoppedPosY - 1);
			}
			while (stoppedInThisMap && gameInfo.mapInfo[stoppedPosY, curPosX].Equals("e"))
			{
				stoppedPosY = ((stoppedPosY == gameInfo.mapTopIdx) ? gameInfo.mapBottomIdx : stoppedPosY - 1);
			}
			StartCoroutine(MoveMonsterToNewPosition(monsterIdx, curPosX, curPosY, curPosX, curPosY, curPosX, stoppedPosY, DIRECTION.Down, !stoppedInThisMap));
		}
	}

	/// <summary>
	/// Mirror of MoveMonsterUp along the row: it scans leftward, wraps from the right edge, and
	/// steps back rightward off a "B" or "e" target.
	/// </summary>
	void MoveMonsterLeft()
	{
		for (int idx = 0; idx < gameInfo.monsterCCount; ++idx)
		{
			monsterCInfiniteLoopCount[idx] = 0;
			isMonsterCMoving[idx] = false;
		}
		int curPosY = 0;
		int curPosX = 0;
		int	stoppedPosX = 0;
		int monsterIdx = -1;

		for (int idx = 0; idx < gameInfo.monsterCArrY.Count; ++idx)
		{
			if (gameInfo.monsterCStatus[idx] != InfiniteModeGameInfo.MONSTERSTATUS.Alive)
			{
				continue;
			}
			curPosY = gameInfo.monsterCArrY[idx];
			curPosX = gameInfo.monsterCArrX[idx];
			monsterIdx = idx;

			bool	stoppedInThisMap = false;
			//Left
			for (int idxX = curPosX; idxX >= gameInfo.mapLeftIdx; --idxX)
			{
				if (!CanMonsterCMoveTo(curPosY, idxX))
				{
					stoppedPosX = idxX;
					stoppedInThisMap = true;
					break;
				}
			}

			//Round Turn
			if (!stoppedInThisMap)
			{
				// Wrapped scan, from the right edge down to just right of the monster.
				for (int idxX = gameInfo.mapRightIdx; idxX > curPosX; --idxX)
				{
					if (!CanMonsterCMoveTo(curPosY, idxX))
					{
						stoppedPosX = idxX;
						stoppedInThisMap = true;
						break;
					}
				}
			}

			//Check if B is on Stoped Position 
			if (stoppedInThisMap && IsStoneOnPosYX(curPosY, stoppedPosX))
			{
				// Steps back one column rightward, wrapping from mapRightIdx to mapLeftIdx.
				stoppedPosX = ((stoppedPosX == gameInfo.mapRightIdx) ? gameInfo.mapLeftIdx : stoppedPosX + 1);
			}
			while (stoppedInThisMap && gameInfo.mapInfo[curPosY, stoppedPosX].Equals("e"))
			{
				stoppedPosX = ((stoppedPosX == gameInfo.mapRightIdx) ? gameInfo.mapLeftIdx : stoppedPosX + 1);
			}
			StartCoroutine(MoveMonsterToNewPosition(monsterIdx, curPosX, curPosY, curPosX, curPosY, stoppedPosX, curPosY, DIRECTION.Left, !stoppedInThisMap));
		}
	}

	/// <summary>
	/// Mirror of MoveMonsterLeft: it scans rightward, wraps from the left edge, and steps back
	/// leftward off a "B" or "e" target.
	/// </summary>
	void MoveMonsterRight()
	{
		for (int idx = 0; idx < gameInfo.monsterCCount; ++idx)
		{
			monsterCInfiniteLoopCount[idx] = 0;
			isMonsterCMoving[idx] = false;
		}
		int curPosY = 0;
		int curPosX = 0;
		int	stoppedPosX = 0;
		int monsterIdx = -1;

		for (int idx = 0; idx < gameInfo.monsterCArrY.Count; ++idx)
		{
			if (gameInfo.monsterCStatus[idx] != InfiniteModeGameInfo.MONSTERSTATUS.Alive)
			{
				continue;
			}
			curPosY = gameInfo.monsterCArrY[idx];
			curPosX = gameInfo.monsterCArrX[idx];
			monsterIdx = idx;

			bool	stoppedInThisMap = false;
			//Right
			for (int idxX = curPosX; idxX <= gameInfo.mapRightIdx; ++idxX)
			{
				if (!CanMonsterCMoveTo(curPosY, idxX))
				{
					stoppedPosX = idxX;
					stoppedInThisMap = true;
					break;
				}
			}

			//Round Turn
			if (!stoppedInThisMap)
			{
				for (int idxX = gameInfo.mapLeftIdx; idxX < curPosX; ++idxX)
				{
					if (!CanMonsterCMoveTo(curPosY, idxX))
					{
						stoppedPosX = idxX;
						stoppedInThisMap = true;
						break;
					}
				}
			}

			//Check if B is on Stoped Position 
			if (stoppedInThisMap && IsStoneOnPosYX(curPosY, stoppedPosX))
			{
				// Steps back one column leftward, wrapping from mapLeftIdx to mapRightIdx.
				stoppedPosX = ((stoppedPosX == gameInfo.mapLeftIdx) ? gameInfo.mapRightIdx : stoppedPosX - 1);
			}
			while (stoppedInThisMap && gameInfo.mapInfo[curPosY, stoppedPosX].Equals("e"))
			{
				stoppedPosX = ((stoppedPosX == gameInfo.mapLeftIdx) ? gameInfo.mapRightIdx : stoppedPosX - 1);
			}
			StartCoroutine(MoveMonsterToNewPosition(monsterIdx, curPosX, curPosY, curPosX, curPosY, stoppedPosX, curPosY, DIRECTION.Right, !stoppedInThisMap));
		}
	}
		
	#endregion

	void DoPhaseClearAnimationAndIncreasePhaseNumber()
	{
		bJustRevivedBefore = false;
		StartCoroutine(DoPhaseClearAnimationAndIncreasePhaseNumberCR()); 
	}

	/// <summary>
	/// Waits until all monster motion and the killMonster frame animation have finished, then locks
	/// input and plays the clear effect.
	/// </summary>
	IEnumerator DoPhaseClearAnimationAndIncreasePhaseNumberCR()
	{
		while (!IsAllMonsterBMovingFinished())
		{
			yield return new WaitForSeconds(0f);
		}

		while (!IsAllMonsterCMovingFinished())
		{
			yield return new WaitForSeconds(0f);
		}

		while (killMonster.BDoFrameAnimation)
		{
			yield return new WaitForSeconds(0f);
		}
			
		isMoving = true;
		SetStopDetectGesture(true);
		bDoQuestClearAnimation = true;
		StartCoroutine(QuestClearAnimationCR());
		// Invoke looks the method up by its name string, so renaming
		// IncreasePhaseAndCheckLevelClear breaks this call silently. The 1.4 s delay is how long
		// the clear animation runs.
		Invoke("IncreasePhaseAndCheckLevelClear", 1.4f);
	}

	/// <summary>
	/// Advances one frame about every 0.2 s, redrawn 482 units above the character's cell, and
	/// cycles through MAX_CHAR_SPRITE frames until IncreasePhaseAndCheckLevelClear clears the flag.
	/// </summary>
	IEnumerator QuestClearAnimationCR()
	{
		while (bDoQuestClearAnimation)
		{
			yield return new WaitForSeconds(0f);
			timePassedForQeustClearAnimation += Time.deltaTime;
			if (timePassedForQeustClearAnimation >= 0.2f)
			{
				timePassedForQeustClearAnimation = 0f;
				questClearImage.transform.localPosition = GetPositionByGameMapIndex(gameInfo.charPos.Y, gameInfo.charPos.X);
				questClearImage.transform.localPosition += new Vector3(0f, 482f, 0f);
				questClearImage.sprite = objSprites.sprQuestEffect[questClearAnimationIdx];
				++questClearAnimationIdx;
				if (questClearAnimationIdx >= MAX_CHAR_SPRITE)
				{
					questClearAnimationIdx = 0;
				}
			}
		}

		// Parks the image off to the side once the loop ends.
		questClearImage.transform.localPosition = new Vector3(-880f, 15f);
	}

	/// <summary>
	/// Ends the clear animation and unlocks movement, then chooses the outcome. Standing on the
	/// trophy cell with an "ev" prefix leads to the episode reward and with a "tr" prefix to the
	/// gem reward; any other case goes to the next level. trophyStr needs at least two characters,
	/// or Substring throws.
	/// </summary>
	void IncreasePhaseAndCheckLevelClear()
	{
		bDoQuestClearAnimation = false;
		isMoving = false;
		questClearImage.transform.localPosition = new Vector3(-880f, 15f);

		if (gameInfo.charPos.Y == gameInfo.trophyPos.Y && gameInfo.charPos.X == gameInfo.trophyPos.X && gameInfo.trophyStr.Substring(0, 2).Equals("ev"))
		{
			DungeonClearWithNonTrophy();
		}
		else if (gameInfo.charPos.Y == gameInfo.trophyPos.Y && gameInfo.charPos.X == gameInfo.trophyPos.X && gameInfo.trophyStr.Substring(0, 2).Equals("tr"))
		{
			DungeonClear();
		}
		else
		{
			GoToNextLevel();
		}
	}

	/// <summary>
	/// Loads room A or room B only when the character stands on that exit. CheckSetMapInfoFinished
	/// is started in every case, including when neither exit matches.
	/// </summary>
	void GoToNextLevel()
	{
		if (gameInfo.charPos.Y == gameInfo.exitARoomPos.Y && gameInfo.charPos.X == gameInfo.exitARoomPos.X)
		{
			gameInfo.IsMonsterArrFinished = false;
			gameInfo.SetMapInfo(gameInfo.exitARoomName);
		}
		else if (gameInfo.charPos.Y == gameInfo.exitBRoomPos.Y && gameInfo.charPos.X == gameInfo.exitBRoomPos.X)
		{
			gameInfo.IsMonsterArrFinished = false;
			gameInfo.SetMapInfo(gameInfo.exitBRoomName);
		}
		StartCoroutine(CheckSetMapInfoFinished());
	}

	void DungeonClearWithNonTrophy()
	{
		// The digits after the two-character prefix give a 1-based slot, so "ev3" gives 3.
		// int.Parse throws on non-digits, and a slot outside 1 to the string length makes
		// Substring throw.
		int	episodeNum = int.Parse(gameInfo.trophyStr.Substring(2, (gameInfo.trophyStr.Length - 2)));
		string	gotEpisode = SecuredPlayerPrefs.GetString("GotEpisode", "0000000000000000");
		//Reward System
		bool	bGetEpisodeNow = (gotEpisode.Substring(episodeNum - 1, 1).Equals("1")) ? false : true;

		// Sets that slot to "1": for slot 3, "0000000000000000" becomes "0010000000000000".
		// Whether the reward is new was read before this write, so a repeat clear leaves the
		// string unchanged and shows the already-owned message.
		gotEpisode = gotEpisode.Substring(0, (episodeNum - 1)) + "1" + gotEpisode.Substring(episodeNum, (gotEpisode.Length - episodeNum));
		SecuredPlayerPrefs.SetString("GotEpisode", gotEpisode);
		SecuredPlayerPrefs.Save();

		gotTreasureImage.sprite = menu.sprTrophy[33];
		gotTreasureImage.SetNativeSize();
		gotTreasureImage.transform.localPosition = new Vector3(0f, 100f);
		gotTreasureImage.transform.localScale = new Vector3(1f, 1f, 1f);

		int cnt = 0;
		for (int idx = 0; idx < gotEpisode.Length; ++idx)
		{
			if (gotEpisode.Substring(idx, 1).Equals("1"))
			{
				++cnt;
			}
		}

		if (bGetEpisodeNow)
		{
			ShowTreasureAnimationPanel(true, localString.GetLocalizedStringInDungeonMode("DUNGEON_EPISODE_SUCCESS"));
		}
		else
		{
			ShowTreasureAnimationPanel(true, localString.GetLocalizedStringInDungeonMode("DUNGEON_EPISODE_ALREADY"));
		}

		// Analysis
		dict.Clear();
		dict["episode_room"] = gameInfo.roomName;
		Analytics.CustomEvent("EpisodeCleared", dict);

		// Interstitials are turned off when bHairBandPurchased is true; otherwise the play-count
		// check decides.
		if (bHairBandPurchased)
		{
			SetShowInterstitial(false);
		}
		else
		{
			CheckPlayCountConditionAndDetermineSetToShowInterstitial(true);
		}
	}

	/// <summary>
	/// Same slot scheme as the episode path on a 31-character string. Here the parsed number is
	/// also used directly as the index into menu.sprTrophy.
	/// </summary>
	void DungeonClear()
	{
		int	trophyNum = int.Parse(gameInfo.trophyStr.Substring(2, (gameInfo.trophyStr.Length - 2)));
		string	gotTrophy = SecuredPlayerPrefs.GetString("GotTrophy", "0000000000000000000000000000000");
		//Reward System
		bool	bGetTrophyNow = (gotTrophy.Substring(trophyNum - 1, 1).Equals("1")) ? false : true;

		gotTrophy = gotTrophy.Substring(0, (trophyNum - 1)) + "1" + gotTrophy.Substring(trophyNum, (gotTrophy.Length - trophyNum));
		SecuredPlayerPrefs.SetString("GotTrophy", gotTrophy);
		SecuredPlayerPrefs.Save();

		gotTreasureImage.sprite = menu.sprTrophy[trophyNum];
		gotTreasureImage.SetNativeSize();
		gotTreasureImage.transform.localPosition = new Vector3(0f, 100f);
		gotTreasureImage.transform.localScale = new Vector3(1f, 1f, 1f);

		if (bGetTrophyNow)
		{
			ShowTreasureAnimationPanel(true, localString.GetLocalizedStringInDungeonMode("DUNGEON_TROPHY_SUCCESS"));
		}
		else
		{
			ShowTreasureAnimationPanel(true, localString.GetLocalizedStringInDungeonMode("DUNGEON_TROPHY_ALREADY"));
		}

		// Analysis
		dict.Clear();
		dict["gem_number"] = "no_" + trophyNum.ToString("D2");
		Analytics.CustomEvent("GemCleared", dict);

		// Counts every collected gem, not only the one just earned, so the thresholds below also
		// apply on repeat clears.
		int	totalCnt = 0;
		for (int idx = 0; idx < gotTrophy.Length; ++idx)
		{
			if (gotTrophy.Substring(idx, 1).Equals("1"))
			{
				++totalCnt;
			}
		}

		// The checks are not exclusive: a total of 12 unlocks the 10, 5 and 1 achievements, each
		// requested again on every clear.
		if (totalCnt >= 31)
		{
			GSC.GameServiceClass.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_THIRTYFIRST_GEMS", false);
		}

		if (totalCnt >= 30)
		{
			GSC.GameServiceClass.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_THIRTIETH_GEMS", false);
		}

		if (totalCnt >= 25)
		{
			GSC.GameServiceClass.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_TWENTYFIFTH_GEMS", false);
		}

		if (totalCnt >= 20)
		{
			GSC.GameServiceClass.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_TWENTIETH_GEMS", false);
		}

		if (totalCnt >= 15)
		{
			GSC.GameServiceClass.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_FIFTEENTH_GEMS", false);
		}

		if (totalCnt >= 10)
		{
			GSC.GameServiceClass.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_TENTH_GEMS", false);
		}

		if (totalCnt >= 5)
		{
			GSC.GameServiceClass.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_FIFTH_GEMS", false);
		}

		if (totalCnt >= 1)
		{
			GSC.GameServiceClass.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_FIRST_GEMS", false);

			// The review flag is set only when the first gem ever is newly earned.
			if (bGetTrophyNow && totalCnt == 1)
			{
				SecuredPlayerPrefs.SetInt("ReviewPopUpDungeon", 1);
				SecuredPlayerPrefs.Save();
			}

			// When reviews are not suppressed and the review flag is set, interstitials are turned
			// off whatever the purchase state; otherwise the same purchase/play-count rule as the
			// episode path applies.
			if (SecuredPlayerPrefs.GetInt("DoNotShowReviewPopUp", 0) == 0)
			{
				if (SecuredPlayerPrefs.GetInt("ReviewPopUpDungeon", 0) == 1)
				{
					if (bHairBandPurchased)
					{
						SetShowInterstitial(false);
					}
					else
					{
						SetShowInterstitial(false);
					}
				}
				else
				{
					if (bHairBandPurchased)
					{
						SetShowInterstitial(false);
					}
					else
					{
						CheckPlayCountConditionAndDetermineSetToShowInterstitial(true);
					}
				}
			}
			else
			{
				if (bHairBandPurchased)
				{
					SetShowInterstitial(false);
				}
				else
				{
					CheckPlayCountConditionAndDetermineSetToShowInterstitial(true);
				}
			}
		}
	}

	/// <summary>
	/// Clears the on-empty state and restores the visible hero sprite before continuing; the
	/// hair-band variant is chosen when bHairBandPurchased is true.
	/// </summary>
	public void ReGenAtStartPoint()
	{
		isMovingOnEmpty = false;
		characterImage.sprite = bHairBandPurchased ? objSprites.sprHeroHB[charAnimationIdx] : objSprites.sprHero[charAnimationIdx];

		ContinueGame();
	}

	public void OnFlagButtonClicked()
	{
		if (isMoving)
		{
			return;
		}
	}

	/// <summary>
	/// Read with a default of 3; the new value affects move timing from the next
	/// MoveMonsterToNewPosition step on.
	/// </summary>
	public void RefreshSmoothnessValue()
	{
		smoothnessValue = SecuredPlayerPrefs.GetInt("SmoothnessValue", 3);
	}

	#region Touch Detector Related Function
	/// <summary>
	/// Turning detection back on also resumes frame animation, but turning it off leaves frame
	/// animation running.
	/// </summary>
	public void SetStopDetectGesture(bool bStop)
	{
		stopDetectGesture = bStop;
		if (!bStop)
		{
			bDoFrameAnimation = true;
		}
	}
		
	/// <summary>
	/// Ignored while the hero moves or gestures are blocked; frame animation is paused before the
	/// menu opens.
	/// </summary>
	public void OnMenuButtonClicked()
	{
		if (isMoving)
		{
			return;
		}
		if (stopDetectGesture)
		{
			return;
		}

		efManager.PlayEffect(EF.Effect.Select);
		bDoFrameAnimation = false;

		menu.ShowMenuPanel(string.Empty);
	}
		
	/// <summary>
	/// Resets the title text on the "ModeText" sibling of the first quest list panel.
	/// </summary>
	public void OnMenuClosed()
	{
		questListPanel[0].transform.parent.FindChild("ModeText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_TITLE");
	}

	/// <summary>
	/// Same guards as the menu button, but it opens the menu on its minimap page.
	/// </summary>
	public void OnShowMiniMapPanelButtonClicked()
	{
		if (isMoving)
		{
			return;
		}

		if (stopDetectGesture)
		{
			return;
		}

		efManager.PlayEffect(EF.Effect.Select);
		bDoFrameAnimation = false;

		menu.ShowMenuPanel("MINIMAP");
	}
	#endregion
		
	/// <summary>
	/// Cells starting with "B", "M" or "V" block the hero unless their second character is a digit
	/// greater than the current phase. With phase 2, "B3" is passable, while "B2" and "B" both
	/// block.
	/// </summary>
	private bool CanHeroMoveTo(int y, int x)
	{
		string	charInfo = gameInfo.mapInfo[y, x];
		if (charInfo.Substring(0, 1).Equals("B") || charInfo.Substring(0, 1).Equals("M") || charInfo.Substring(0, 1).Equals("V"))
		{
			if (charInfo.Length > 1)
			{
				int phase = int.Parse(charInfo.Substring(1, 1));
				if (phase > gameInfo.phase)
				{
					return true;
				}
			}
			return false;
		}

		return true;
	}

	private bool IsStoneOnPosYX(int y, int x)
	{
		if (gameInfo.mapInfo[y, x].Substring(0, 1).Equals("B"))
		{
			return true;
		}
		return false;
	}

	#region StopAnimation related Function
	/// <summary>
	/// Resets this monster's step and over-move counters and starts the stop animation.
	/// </summary>
	IEnumerator DoMonsterCStopAnimation(int monIdx, DIRECTION dir)
	{
		MonsterCStopAnimationStep[monIdx] = 0;
		MonsterCStopOverMoveCount[monIdx] = 0;
		bDoMonsterCStopAnimation[monIdx] = true;

		StartCoroutine(MonsterCStopAnimationCR(monIdx, dir));
		yield return null;
	}

	/// <summary>
	/// A monster that is no longer Alive skips the animation but is still released and handed to
	/// processing below.
	/// </summary>
	IEnumerator MonsterCStopAnimationCR(int monIdx, DIRECTION dir)
	{
		if (gameInfo.monsterCStatus[monIdx] == InfiniteModeGameInfo.MONSTERSTATUS.Alive)
		{
			while (bDoMonsterCStopAnimation[monIdx])
			{
				yield return new WaitForSeconds(0f);
				timePassedForMonsterCStopAnimation[monIdx] += Time.deltaTime;


				// Steps 0 and 1 act only on ticks where at least 0.02 s has built up since the
				// last reset.
				if (timePassedForMonsterCStopAnimation[monIdx] >= 0.02f)
				{
					if (MonsterCStopAnimationStep[monIdx] == 0)
					{
						//Expand
						if (monsterCImages[monIdx].transform.localScale.x < 1.7f)
						{
							float x = monsterCImages[monIdx].transform.localPosition.x;
							float y = monsterCImages[monIdx].transform.localPosition.y;

							switch (lastMove)
							{
							case DIRECTION.Up:
								y += 6f;
								break;
							case DIRECTION.Down:
								y -= 6f;
								break;
							case DIRECTION.Left:
								x -= 6f;
								break;
							case DIRECTION.Right:
								x += 6f;
								break;
							}
							monsterCImages[monIdx].transform.localPosition = new Vector3(x, y);
						}
						++(MonsterCStopAnimationStep[monIdx]);
						timePassedForMonsterCStopAnimation[monIdx] = 0f;
					}
					else if (MonsterCStopAnimationStep[monIdx] == 1)
					{
						//Wait
						if (timePassedForMonsterCStopAnimation[monIdx] > 0.1f)
						{
							++(MonsterCStopAnimationStep[monIdx]);
							timePassedForMonsterCStopAnimation[monIdx] = 0f;
						}
					}
					else if (MonsterCStopAnimationStep[monIdx] == 2)
					{
						float x = monsterCImages[monIdx].transform.localPosition.x;
						float y = monsterCImages[monIdx].transform.localPosition.y;

						//Shrink
						for (int count = 0; count < (3 - MonsterCStopOverMoveCount[monIdx]); ++count)
						{
							switch (lastMove)
							{
							case DIRECTION.Up:
								--y;
								break;
							case DIRECTION.Down:
								++y;
								break;
							case DIRECTION.Left:
								++x;
								break;
							case DIRECTION.Right:
								--x;
								break;
							}
						}
						monsterCImages[monIdx].transform.localPosition = new Vector3(x, y);

						++(MonsterCStopOverMoveCount[monIdx]);
						if (MonsterCStopOverMoveCount[monIdx] > 2)
						{
							++(MonsterCStopAnimationStep[monIdx]);
							MonsterCStopOverMoveCount[monIdx] = 0;
							timePassedForMonsterCStopAnimation[monIdx] = 0f;
						}
					}
					else if (MonsterCStopAnimationStep[monIdx] == 3)
					{
						// Step 3 snaps the monster to its stored cell, so it ends on the exact
						// position even when the push was skipped.
						monsterCImages[monIdx].transform.localPosition = GetPositionByGameMapIndex(gameInfo.monsterCArrY[monIdx], gameInfo.monsterCArrX[monIdx]);

						bDoMonsterCStopAnimation[monIdx] = false;
					}
				}
			}
		}
		// Released before processing, so the merge scan includes this monster.
		isMonsterCMoving[monIdx] = false;
		ProcessStoppedOrInfiniteMovedMonsterC(dir, monIdx);
		yield break;
	}

	/// <summary>
	/// Hero counterpart of DoMonsterCStopAnimation, using the hero's own step, counter and flag
	/// fields.
	/// </summary>
	IEnumerator DoHeroStopAnimation(DIRECTION dir)
	{
		heroStopAnimationStep = 0;
		heroStopOverMoveCount = 0;
		bDoHeroStopAnimation = true;

		StartCoroutine(HeroStopAnimationCR(dir));

		yield return null;
	}
	#endregion
}
