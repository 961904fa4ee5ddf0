/*
 * Drives monster movement and the end-of-quest sequence on a grid map whose cells are 54 units
 * apart. Movement coroutines slide monster B and monster C images through intermediate positions,
 * snap them onto the exact cell and update the stone mask drawn under them. Monster C moves one
 * cell per coroutine and restarts itself until it reaches its target or loops back to its origin;
 * a shared processing pass then merges or removes C monsters. When a phase is cleared, moves are
 * tallied and, on the last phase, best moves, stars, gold and achievements are stored before the
 * quest clear animation runs and finally advances the phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using GSC;

public partial class StoryModeScene : MonoBehaviour
{
    /// <summary>
    /// Slides monster B one cell from (yPos, xPos) toward (targetPosY, targetPosX) in
    /// smoothnessValue - 1 steps, then snaps it onto the target cell. For example, with
    /// smoothnessValue 5 and DIRECTION.Up, the image moves up 10.8, 21.6, 32.4 and 43.2 units,
    /// waiting 0.02 s between steps, and then lands on the full 54-unit cell position. Clearing
    /// isMonsterBMoving[i] at the end is what lets IsAllMonsterBMovingFinished report completion.
    /// </summary>
    IEnumerator MoveMonsterBAndCheckHitHeroSmoothly(int i, int yPos, int xPos, int targetPosY, int targetPosX, DIRECTION monsterDir)
    {
        Vector3 currentPosV3 = GetPositionByGameMapIndex(yPos, xPos);
        Vector3 targetPosV3 = GetPositionByGameMapIndex(targetPosY, targetPosX);
        int smoothMovingIdx = 0;

        // Only the axis of travel is interpolated from the start cell; the other axis keeps the
        // target cell's value, which equals the start cell's for a straight one-cell move.
        while (smoothMovingIdx < smoothnessValue - 1)
        {
            smoothMovingIdx++;
            switch (monsterDir)
            {
                case DIRECTION.Up:
                    targetPosV3.y = currentPosV3.y + 54f / smoothnessValue * smoothMovingIdx;
                    break;
                case DIRECTION.Down:
                    targetPosV3.y = currentPosV3.y - 54f / smoothnessValue * smoothMovingIdx;
                    break;
                case DIRECTION.Left:
                    targetPosV3.x = currentPosV3.x - 54f / smoothnessValue * smoothMovingIdx;
                    break;
                case DIRECTION.Right:
                    targetPosV3.x = currentPosV3.x + 54f / smoothnessValue * smoothMovingIdx;
                    break;
            }
            monsterBImages[i].transform.localPosition = targetPosV3;
            yield return new WaitForSeconds(0.1f / smoothnessValue);
        }

        // Snapping to the exact cell position removes any rounding left by the stepped moves, and
        // it also covers smoothnessValue 1, where the loop runs zero times.
        targetPosV3 = GetPositionByGameMapIndex(targetPosY, targetPosX);
        monsterBImages[i].transform.localPosition = targetPosV3;

        // The row check runs first so that the bottom row never indexes objImages one row past the
        // map; only a stone sprite in the cell directly below turns the mask on.
        if (gameInfo.monsterBArrY[i] < gameInfo.mapBottomIdx && objImages[(targetPosY) + 1, targetPosX].sprite == sprStone)
        {
            monsterBLowerMaskImageParent[i].sprite = objSprites.sprWhiteMask;
            monsterBLowerMaskImage[i].sprite = sprStone;
        }
        else
        {
            monsterBLowerMaskImageParent[i].sprite = objSprites.sprAlpha;
            monsterBLowerMaskImage[i].sprite = objSprites.sprAlpha;
        }

        // The mask is placed at the cell below the monster and then raised 26 units.
        monsterBLowerMaskImageParent[i].transform.localPosition = GetPositionByGameMapIndex(targetPosY + 1, targetPosX);
        monsterBLowerMaskImageParent[i].transform.localPosition += new Vector3(0f, 26f, 0f);

        isMonsterBMoving[i] = false;
    }

    #region Detects Whether Monster Can Move Into Position
    /// <summary>
    /// A cell is enterable only if its first character is ".", "P" or "M" and no alive monster of
    /// type A, B or C stands on it. The start position skips the occupancy check, so any number of
    /// monsters may share it. Each map cell must be a non-empty string, because Substring(0, 1)
    /// throws on an empty one.
    /// </summary>
    bool CanMonsterMoveTo(int y, int x)
    {
        string cell = gameInfo.mapInfo[y, x];
        if (cell.Substring(0, 1).Equals(".")
            || cell.Substring(0, 1).Equals("P")
            || cell.Substring(0, 1).Equals("M"))
        {
            if (y != gameInfo.startPos.Y || x != gameInfo.startPos.X)
            {
                for (int i = 0; i < gameInfo.monsterAArrY.Count; i++)
                {
                    if (gameInfo.monsterAStatus[i] == StoryModeGameInfo.MONSTERSTATUS.Alive
                        && gameInfo.monsterAArrY[i] == y && gameInfo.monsterAArrX[i] == x)
                        return false;
                }
                for (int i = 0; i < gameInfo.monsterBArrY.Count; i++)
                {
                    if (gameInfo.monsterBStatus[i] == StoryModeGameInfo.MONSTERSTATUS.Alive
                        && gameInfo.monsterBArrY[i] == y && gameInfo.monsterBArrX[i] == x)
                        return false;
                }
                for (int i = 0; i < gameInfo.monsterCArrY.Count; i++)
                {
                    if (gameInfo.monsterCStatus[i] == StoryModeGameInfo.MONSTERSTATUS.Alive
                        && gameInfo.monsterCArrY[i] == y && gameInfo.monsterCArrX[i] == x)
                        return false;
                }
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// A cell starting with "B" blocks monster C unless its second character is a digit greater
    /// than the current phase. For example, "B3" in phase 2 returns true, while "B2" in phase 2 and
    /// a bare "B" both return false. Every cell that does not start with "B" is passable. A
    /// non-digit second character makes int.Parse throw.
    /// </summary>
    bool CanMonsterCMoveTo(int y, int x)
    {
        string cell = gameInfo.mapInfo[y, x];
        if (cell.Substring(0, 1).Equals("B"))
        {
            if (cell.Length > 1)
            {
                int floorNumber = int.Parse(cell.Substring(1, 1));
                if (floorNumber > gameInfo.phase)
                {
                    return true;
                }
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true when no B monster is flagged as moving. It also returns true when
    /// gameInfo.IsMonsterArrFinished is false, because the flags are then not inspected at all.
    /// </summary>
    bool IsAllMonsterBMovingFinished()
    {
        bool bFinished = true;
        if (gameInfo.IsMonsterArrFinished)
        {
            for (int i = 0; i < gameInfo.monsterBCount; i++)
            {
                if (isMonsterBMoving[i])
                {
                    bFinished = false;
                    break;
                }
            }
        }
        return bFinished;
    }
    /// <summary>
    /// Same rule as the monster B check, applied to isMonsterCMoving over monsterCCount entries.
    /// </summary>
    bool IsAllMonsterCMovingFinished()
    {
        bool bFinished = true;
        if (gameInfo.IsMonsterArrFinished)
        {
            for (int i = 0; i < gameInfo.monsterCCount; i++)
            {
                if (isMonsterCMoving[i])
                {
                    bFinished = false;
                    break;
                }
            }
        }
        return bFinished;
    }
    #endregion

    /// <summary>
    /// Moves monster C exactly one cell per call and then starts a new instance of itself for the
    /// next cell, so the whole path is a chain of coroutines. Every call receives the same origin
    /// and target. In normal mode the chain ends at the target with the stop animation. In infinite
    /// mode the chain ends when the monster reaches its origin a second time, at which point the
    /// monster is marked WillBeDead and passed to the shared processing pass.
    /// </summary>
    IEnumerator MoveMonsterToNewPosition(int monIdx
        , int originPosX, int originPosY, int curPosX, int curPosY, int targetPosX, int targetPosY
        , DIRECTION dir
        , bool isInfiniteMove = false)
    {
        // The flag stays true across the whole chain and is cleared only by the processing pass.
        isMonsterCMoving[monIdx] = true;

        // Short pause before each cell. For example, smoothnessValue 5 gives 0.1 / 4 / 5 = 0.005
        // s, and smoothnessValue 1 gives 0.1 s, which avoids dividing by zero.
        float delay = smoothnessValue > 1 ? 0.1f / (smoothnessValue - 1) / smoothnessValue : 0.1f / smoothnessValue;
        yield return new WaitForSeconds(delay);

        // The target check happens before the step, so a monster already on its target does not
        // move at all.
        if (!isInfiniteMove && curPosY == targetPosY && curPosX == targetPosX)
        {
            StartCoroutine(DoMonsterCStopAnimation(monIdx, dir));
            yield break;
        }

        // The start position is taken before the indices change so the slide begins at the cell
        // the monster is leaving.
        Vector3 currentPosV3 = GetPositionByGameMapIndex(curPosY, curPosX);

        switch (dir)
        {
            case DIRECTION.Up:
                curPosY--;
                break;
            case DIRECTION.Down:
                curPosY++;
                break;
            case DIRECTION.Left:
                curPosX--;
                // Left keeps the unrotated sprite and Right mirrors it with a 180-degree turn
                // around Y, so the image faces the direction of travel.
                monsterCImages[monIdx].transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                break;
            case DIRECTION.Right:
                curPosX++;
                monsterCImages[monIdx].transform.localEulerAngles = new Vector3(0f, 180f, 0f);
                break;
        }

        // The map wraps on both axes: stepping above mapTopIdx lands on mapBottomIdx, and stepping
        // past the right edge lands on mapLeftIdx. On a wrap the slide below still runs from the
        // old cell past the edge, and the final snap then puts the image on the opposite side.
        curPosY = curPosY < gameInfo.mapTopIdx ? gameInfo.mapBottomIdx : curPosY;
        curPosY = curPosY > gameInfo.mapBottomIdx ? gameInfo.mapTopIdx : curPosY;
        curPosX = curPosX < gameInfo.mapLeftIdx ? gameInfo.mapRightIdx : curPosX;
        curPosX = curPosX > gameInfo.mapRightIdx ? gameInfo.mapLeftIdx : curPosX;

        // The logical position is stored before the slide finishes, so collision and merge checks
        // see the new cell while the image is still moving.
        gameInfo.monsterCArrY[monIdx] = curPosY;
        gameInfo.monsterCArrX[monIdx] = curPosX;

        // On an "e" cell the monster image is made fully transparent for that step; any other cell
        // shows the current frame of the monster C animation.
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

        Vector3 targetPosV3 = GetPositionByGameMapIndex(curPosY, curPosX);
        int smoothMovingIdx = 0;
        while (smoothMovingIdx < smoothnessValue - 1)
        {
            smoothMovingIdx++;
            switch (dir)
            {
                case DIRECTION.Up:
                    targetPosV3.y = currentPosV3.y + 54f / smoothnessValue * smoothMovingIdx;
                    break;
                case DIRECTION.Down:
                    targetPosV3.y = currentPosV3.y - 54f / smoothnessValue * smoothMovingIdx;
                    break;
                case DIRECTION.Left:
                    targetPosV3.x = currentPosV3.x - 54f / smoothnessValue * smoothMovingIdx;
                    break;
                case DIRECTION.Right:
                    targetPosV3.x = currentPosV3.x + 54f / smoothnessValue * smoothMovingIdx;
                    break;
            }
            monsterCImages[monIdx].transform.localPosition = targetPosV3;
            // The infinite-loop indicator follows the monster 45 units above it during each step.
            monsterCInfiniteImage[monIdx].transform.localPosition = new Vector3(targetPosV3.x, targetPosV3.y + 45f);
            yield return new WaitForSeconds(0.1f / smoothnessValue);
        }

        targetPosV3 = GetPositionByGameMapIndex(curPosY, curPosX);
        monsterCImages[monIdx].transform.localPosition = targetPosV3;
        monsterCInfiniteImage[monIdx].transform.localPosition = new Vector3(targetPosV3.x, targetPosV3.y + 45f);

        if (gameInfo.monsterCArrY[monIdx] < gameInfo.mapBottomIdx && objImages[(curPosY) + 1, curPosX].sprite == sprStone)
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

        // Returning to the origin cell counts one loop and shows the infinite sprite. This check
        // runs in normal mode too whenever the path crosses the origin. The count is not reset
        // here, so the second arrival ends the chain.
        if (curPosX == originPosX && curPosY == originPosY)
        {
            monsterCInfiniteLoopCount[monIdx]++;
            monsterCInfiniteImage[monIdx].sprite = objSprites.sprInfinite;

            if (monsterCInfiniteLoopCount[monIdx] >= 2)
            {
                gameInfo.monsterCStatus[monIdx] = StoryModeGameInfo.MONSTERSTATUS.WillBeDead;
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
    /// Wrapper that starts the shared processing coroutine so callers outside a coroutine can
    /// trigger it.
    /// </summary>
    void ProcessStoppedOrInfiniteMovedMonsterC(DIRECTION dir, int monIdx)
    {
        StartCoroutine(ProcessStoppedOrInfiniteMovedMonsterCCR(dir, monIdx));
    }
    /// <summary>
    /// Resolves monster C state after a move ends. Only one pass runs at a time:
    /// isProcessingMonsterC acts as a flag that later callers poll once per frame until it clears.
    /// Frame animation is paused during the pass and resumed at the end. A WillBeDead monster is
    /// simply removed. Otherwise every alive C monster that is not moving is grouped by cell, and
    /// the moved monster is then checked against the hero's cell.
    /// </summary>
    IEnumerator ProcessStoppedOrInfiniteMovedMonsterCCR(DIRECTION dir, int monIdx)
    {
        while (isProcessingMonsterC)
        {
            yield return new WaitForSeconds(0f);
        }
        isProcessingMonsterC = true;

        bDoFrameAnimation = false;
        ArrayList monsterYX = new ArrayList();
        ArrayList monsterYXIdx = new ArrayList();

        if (gameInfo.monsterCStatus[monIdx] == StoryModeGameInfo.MONSTERSTATUS.WillBeDead)
        {
            // The infinite-loop death hides both the monster and its loop indicator; no merge or
            // hero hit check runs in this branch.
            gameInfo.monsterCStatus[monIdx] = StoryModeGameInfo.MONSTERSTATUS.Dead;
            monsterCImages[monIdx].sprite = objSprites.sprAlpha;
            monsterCInfiniteImage[monIdx].sprite = objSprites.sprAlpha;
            isMonsterCMoving[monIdx] = false;
        }
        else
        {
            for (int monArrIdx = 0; monArrIdx < gameInfo.monsterCArrY.Count; monArrIdx++)
            {
                if (gameInfo.monsterCStatus[monArrIdx] == StoryModeGameInfo.MONSTERSTATUS.Alive)
                {
                    if (!isMonsterCMoving[monArrIdx])
                    {
                        int yPos = gameInfo.monsterCArrY[monArrIdx];
                        int xPos = gameInfo.monsterCArrX[monArrIdx];
                        // The cell key is zero-padded row then column, for example row 3 and
                        // column 12 give "0312", so different cells never share a key.
                        string posYX = yPos.ToString("D2") + xPos.ToString("D2");

                        // The first monster found on a cell survives. Each later one on the same
                        // cell is set to Dead and hidden, and the survivor grows to the larger of
                        // the two scales times 1.2, capped at 1.7. For example, scales 1.0 and 1.2
                        // give 1.44, while 1.5 would give 1.8 and is clamped to 1.7.
                        if (monsterYX.Contains(posYX))
                        {
                            int sameCellIdx = monsterYX.IndexOf(posYX);
                            gameInfo.monsterCStatus[monArrIdx] = StoryModeGameInfo.MONSTERSTATUS.Dead;
                            monsterCImages[monArrIdx].sprite = objSprites.sprAlpha;

                            efManager.PlayEffect(EF.Effect.MonsterCUnited);
                            float scaleValue = monsterCImages[monArrIdx].transform.localScale.x > monsterCImages[(int)monsterYXIdx[sameCellIdx]].transform.localScale.x ?
                                monsterCImages[monArrIdx].transform.localScale.x : monsterCImages[(int)monsterYXIdx[sameCellIdx]].transform.localScale.x;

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
                }
            }

            isMonsterCMoving[monIdx] = false;

            // Only a monster still alive after merging can hit the hero, and only when it shares
            // the hero's cell.
            if (gameInfo.monsterCStatus[monIdx] == StoryModeGameInfo.MONSTERSTATUS.Alive && gameInfo.charPos.Y == gameInfo.monsterCArrY[monIdx] && gameInfo.charPos.X == gameInfo.monsterCArrX[monIdx])
            {
                ProcessMonsterHitsHero(dir, GameOverScript.CAUSEOFDEATH.MonsterC);
            }
        }

        bDoFrameAnimation = true;
        isProcessingMonsterC = false;
    }

    /// <summary>
    /// Waits for the given delay, then reveals star image number starNum on the clear panel. The
    /// third star also schedules PlayGetTrophyEffectWithDelay 0.8 s later through Invoke by name,
    /// so that method name must stay unchanged. The extra 0.5 s wait on the last star ends the
    /// coroutine without any further action.
    /// </summary>
    IEnumerator SetActiveStageClearStarCR(int starNum, int maxStarCount, float delay)
    {
        yield return new WaitForSeconds(delay);

        questCompleteStarBGImagePanel.transform.FindChild("StarImage" + starNum.ToString()).gameObject.SetActive(true);

        if (starNum == 3)
        {
            Invoke("PlayGetTrophyEffectWithDelay", 0.8f);
        }

        if (starNum == maxStarCount)
        {
            yield return new WaitForSeconds(0.5f);
        }
    }
    /// <summary>
    /// Adds the quest's moves to the stage total and resets the quest counter for every phase. Only
    /// on the final phase (clearLevelPhaseNumber) does it record best moves, compute and store
    /// stars, pay gold, unlock modes and achievements, send analytics and set up the clear panel.
    /// Every phase then locks input and starts QuestClearAnimationCR, which later calls
    /// IncreasePhaseAndCheckLevelClear.
    /// </summary>
    void DoPhaseClearAnimationAndIncreasePhaseNumber()
    {
        bJustRevivedBefore = false;

        SetStageMoves(GetStageMoves() + GetCurrentQuestMoves());
        SetCurrentQuestMoves(0);

        efManager.PlayEffect(EF.Effect.QuestComplete);

        if (gameInfo.phase == gameInfo.clearLevelPhaseNumber)
        {
            bKilledMyMonsterAtThisStage = false;
            bHairBandPRAnimationPlayedAtThisStage = false;

            // The key combines chapter, level and difficulty, for example chapter 2, level 5 on
            // easy gives "BestMovesC02L05Easy". A stored 0 means no record yet, so the first clear
            // always saves.
            int recordedMinMoves = SecuredPlayerPrefs.GetInt("BestMovesC"
                + gameInfo.chapter.ToString("D2") + "L"
                + gameInfo.level.ToString("D2")
                + (isDifficultyEasy == true ? "Easy" : string.Empty)
                , 0);

            if (recordedMinMoves == 0 || GetStageMoves() < recordedMinMoves)
            {
                SecuredPlayerPrefs.SetInt(
                    "BestMovesC"
                    + gameInfo.chapter.ToString("D2") + "L"
                    + gameInfo.level.ToString("D2")
                    + (isDifficultyEasy == true ? "Easy" : string.Empty)
                    , GetStageMoves());
                SecuredPlayerPrefs.Save();
                SetStageBestMoves(GetStageMoves());
            }

            // Maps chapter and level to a zero-based row, with ten levels per chapter. For
            // example, chapter 2 level 5 gives 10 + 5 - 1 = 14. In chapter 0 this index is
            // negative and is used only in the chapter 0 branches that skip the table lookups.
            int stageIndex = ((gameInfo.chapter - 1) * 10) + (gameInfo.level) - 1;

            int minMovesForSecondStar = 0;
            if (gameInfo.chapter > 0)
            {
                if (isDifficultyEasy == true)
                {
                    // The integer part before the first "." of the table entry is parsed, then
                    // reduced by 7837 - stageIndex - 1. Each entry must contain a ".", because
                    // IndexOf returns -1 otherwise and Substring throws.
                    minMovesForSecondStar = int.Parse(gameInfo.minMovesInfoEasy[stageIndex, 0].Substring(0, (gameInfo.minMovesInfoEasy[stageIndex, 0].IndexOf(".")))) - (7837 - stageIndex - 1);
                }
                else
                {
                    minMovesForSecondStar = int.Parse(gameInfo.minMovesInfo[stageIndex, 0].Substring(0, (gameInfo.minMovesInfo[stageIndex, 0].IndexOf(".")))) - (7837 - stageIndex - 1);
                }
            }

            // This default applies to chapter 0. Together with the second-star default of 0 it
            // means any bonus stage clear within 100000000 moves gets three stars.
            int minMovesForThirdStar = 100000000;
            if (gameInfo.chapter > 0)
            {
                if (isDifficultyEasy == true)
                {
                    minMovesForThirdStar = int.Parse(gameInfo.minMovesInfoEasy[stageIndex, 1].Substring(0, (gameInfo.minMovesInfoEasy[stageIndex, 1].IndexOf(".")))) - (7837 - stageIndex - 1);
                }
                else
                {
                    minMovesForThirdStar = int.Parse(gameInfo.minMovesInfo[stageIndex, 1].Substring(0, (gameInfo.minMovesInfo[stageIndex, 1].IndexOf(".")))) - (7837 - stageIndex - 1);
                }
            }

            // Uses the same key scheme as the later save: "Stage15BonusGot" for stageIndex 14, or
            // "StageBonus3BonusGot" for bonus level 3, with "Easy" appended on easy difficulty. A
            // stored negative value is treated as three stars.
            int currentStarCount = SecuredPlayerPrefs.GetInt("Stage"
                + (gameInfo.chapter > 0 ? (stageIndex + 1).ToString() : "Bonus" + gameInfo.level.ToString())
                + "BonusGot"
                + (isDifficultyEasy == true ? "Easy" : string.Empty), 0);

            if (currentStarCount < 0)
            {
                currentStarCount = 3;
            }
            int bonusGoldReward = 0;

            int systemDefinedNewStarCount = 0;

            if (gameInfo.chapter > 0)
            {
                /* Change Language */
                if (langCode == LocalizedString.LANG.EN)
                {
                    questCompleteStarBGImagePanel.transform.FindChild("StageTotalMovesValue").GetComponent<Text>().fontSize = 30;
                    questCompleteStarBGImagePanel.transform.FindChild("StageTotalMovesValue").GetComponent<Text>().text = GetStageMoves().ToString() + " " + localString.GetLocalizedStringInStoryMode("STORY_CURRENT_MOVES_FOR_STAR_PANEL");
                }
                else if (langCode == LocalizedString.LANG.KO)
                {
                    questCompleteStarBGImagePanel.transform.FindChild("StageTotalMovesValue").GetComponent<Text>().fontSize = 30;
                    questCompleteStarBGImagePanel.transform.FindChild("StageTotalMovesValue").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_CURRENT_MOVES_FOR_STAR_PANEL") + " " + GetStageMoves().ToString();
                }
                else if (langCode == LocalizedString.LANG.JP)
                {
                    questCompleteStarBGImagePanel.transform.FindChild("StageTotalMovesValue").GetComponent<Text>().fontSize = 24;
                    questCompleteStarBGImagePanel.transform.FindChild("StageTotalMovesValue").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_CURRENT_MOVES_FOR_STAR_PANEL") + " " + GetStageMoves().ToString();
                }
            }
            else
            {
                questCompleteStarBGImagePanel.transform.FindChild("StageTotalMovesValue").GetComponent<Text>().text = string.Empty;
            }

            questCompleteStarBGImagePanel.transform.FindChild("StarImage1").gameObject.SetActive(false);
            questCompleteStarBGImagePanel.transform.FindChild("StarImage2").gameObject.SetActive(false);
            questCompleteStarBGImagePanel.transform.FindChild("StarImage3").gameObject.SetActive(false);

            if (gameInfo.chapter > 0)
            {
                // The second star needs strictly fewer moves than the threshold, so the panel
                // shows the threshold minus one as the largest qualifying count, while the
                // third-star value is inclusive.
                questCompleteStarBGImagePanel.transform.FindChild("Star2Value").GetComponent<Text>().text = (minMovesForSecondStar - 1).ToString();
                questCompleteStarBGImagePanel.transform.FindChild("Star3Value").GetComponent<Text>().text = (minMovesForThirdStar).ToString();
            }
            else
            {
                questCompleteStarBGImagePanel.transform.FindChild("Star2Value").GetComponent<Text>().text = string.Empty;
                questCompleteStarBGImagePanel.transform.FindChild("Star3Value").GetComponent<Text>().text = string.Empty;
            }

            // Three stars for moves at or below the third threshold, two for moves below the
            // second threshold, otherwise one. The reveal coroutines start 2.5 s, 2.75 s and 3.0 s
            // later, so the stars appear in order.
            if (GetStageMoves() <= minMovesForThirdStar)
            {
                systemDefinedNewStarCount = 3;

                /* Dely */
                StartCoroutine(SetActiveStageClearStarCR(1, 3, 2.5f));
                StartCoroutine(SetActiveStageClearStarCR(2, 3, 2.75f));
                StartCoroutine(SetActiveStageClearStarCR(3, 3, 3.0f));
            }
            else if (GetStageMoves() < minMovesForSecondStar)
            {
                systemDefinedNewStarCount = 2;

                /* Dely */
                StartCoroutine(SetActiveStageClearStarCR(1, 2, 2.5f));
                StartCoroutine(SetActiveStageClearStarCR(2, 2, 2.75f));
            }
            else
            {
                systemDefinedNewStarCount = 1;

                /* Dely */
                StartCoroutine(SetActiveStageClearStarCR(1, 1, 2.5f));
            }

            if (gameInfo.chapter > 0)
            {
                // Gold is paid only for stars beyond those already stored: 25 per star on easy, 50
                // per star on normal, and 300 per star on bonus stages. For example, improving
                // from one to three stars on normal gives 100 gold. A repeat or worse result gives
                // zero or less, so nothing is saved and the bonus panel is hidden.
                bonusGoldReward = (systemDefinedNewStarCount - currentStarCount) * (isDifficultyEasy == true ? 25 : 50);
            }
            else
            {
                bonusGoldReward = (systemDefinedNewStarCount - currentStarCount) * 300;
            }
            if (bonusGoldReward > 0)
            {
                // The new star count is stored only here, so the saved value never decreases.
                SecuredPlayerPrefs.SetInt(
                    "Stage"
                    + (gameInfo.chapter > 0 ? (stageIndex + 1).ToString() : "Bonus" + gameInfo.level.ToString())
                    + "BonusGot"
                    + (isDifficultyEasy == true ? "Easy" : string.Empty)
                    , systemDefinedNewStarCount);
                util.SetGold(util.GetGold() + bonusGoldReward);
                SecuredPlayerPrefs.Save();

                txtGoldBoxCurrentHave.text = util.GetGold().ToString();

                questCompleteStarBGImagePanel.transform.FindChild("BonusPanel").GetComponent<CanvasGroup>().alpha = 1f;
                (questCompleteStarBGImagePanel.transform.FindChild("BonusPanel").FindChild("BonusGoldValue").GetComponent<Text>()).text = bonusGoldReward.ToString();
            }
            else
            {
                questCompleteStarBGImagePanel.transform.FindChild("BonusPanel").GetComponent<CanvasGroup>().alpha = 0f;
            }

            // Clearing chapter 1 level 2 unlocks an achievement and opens both extra modes.
            // bModesUnlockedJustBefore is set only the first time, when neither mode had been
            // opened yet.
            if ((gameInfo.chapter == 1 && gameInfo.level == 2))
            {
                GameServiceClass.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER_1", false);

                if (SecuredPlayerPrefs.GetInt("InfiniteModeOpened", 0) == 0)
                {
                    bModesUnlockedJustBefore = true;

                    SecuredPlayerPrefs.SetInt("InfiniteModeOpened", 1);
                    SecuredPlayerPrefs.SetInt("TimeAttackModeOpened", 1);
                    SecuredPlayerPrefs.Save();
                }
            }

            int threeStarStageCount = 0;

            // Counts three-star results over stages 1 to 27 for the current difficulty. Each
            // threshold that is met unlocks its achievement on every clear, so 27 stages also
            // trigger the 18-stage and 9-stage unlocks.
            for (int i = 0; i < 3 * 3 * 3; i++)
            {
                int stageClearStarNum = SecuredPlayerPrefs.GetInt("Stage" + (i + 1).ToString() + "BonusGot"
                    + (isDifficultyEasy == true ? "Easy" : string.Empty), 0);
                if (stageClearStarNum == 3)
                {
                    threeStarStageCount++;
                }
            }

            if (threeStarStageCount >= 27)
            {
                GameServiceClass.Instance.UnlockAchievement(isDifficultyEasy == true ? "ACHIEVEMENT_ID_PLACEHOLDER_2" : "ACHIEVEMENT_ID_PLACEHOLDER_3", false);
            }
            if (threeStarStageCount >= 18)
            {
                GameServiceClass.Instance.UnlockAchievement(isDifficultyEasy == true ? "ACHIEVEMENT_ID_PLACEHOLDER_4" : "ACHIEVEMENT_ID_PLACEHOLDER_5", false);
            }
            if (threeStarStageCount >= 9)
            {
                GameServiceClass.Instance.UnlockAchievement(isDifficultyEasy == true ? "ACHIEVEMENT_ID_PLACEHOLDER_6" : "ACHIEVEMENT_ID_PLACEHOLDER_7", false);
            }

            dict.Clear();
            dict["gold"] = util.GetGold();
            if (gameInfo.chapter > 0)
            {
                // The event name is zero-padded, for example "Stage15Cleared" or
                // "StageBonus03ClearedEasy", and carries the current gold in dict.
                Analytics.CustomEvent("Stage" + (stageIndex + 1).ToString("D2") + "Cleared" + (isDifficultyEasy == true ? "Easy" : string.Empty), dict);
            }
            else
            {
                Analytics.CustomEvent("StageBonus" + (gameInfo.level).ToString("D2") + "Cleared" + (isDifficultyEasy == true ? "Easy" : string.Empty), dict);
            }

            // Bonus stages hide the next-stage button, so the main and retry buttons are placed at
            // -100 and 100 to sit side by side.
            if (gameInfo.chapter == 0)
            {
                questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").FindChild("StageClearGoMainButton").localPosition = new Vector3(-100, 0);
                questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").FindChild("StageClearRetryButton").localPosition = new Vector3(100f, 0f);
            }
            questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").FindChild("StageClearGoNextStageButton").gameObject.SetActive(gameInfo.chapter > 0);

            if (gameInfo.chapter == 1)
            {
                if (gameInfo.level == 1 || gameInfo.level == 2)
                {
                    ShowTutorialHelpText(TUTORIALTEXT.Nice);
                }
            }
        }

        /* [START] Quest Clear Animation */
        questListPanel[gameInfo.phase - 1].GetComponent<Image>().sprite = objSprites.sprQuestBoxComplete;

        // Input is locked and any queued move is dropped while the clear animation plays.
        isMoving = true;
        SetStopDetectGesture(true);
        nextMove = DIRECTION.Undefined;

        bDoQuestClearAnimation = true;
        StartCoroutine(QuestClearAnimationCR());
        ShowQuestClearBGPanel();

        questCompleteAnimationStep = 0;
        timePassedForQuestCompleteAnimation = 0f;
        questCompleteMoveCount = 0;

        infiniteMoveContinueButtonCG.blocksRaycasts = false;
        /* [END] Quest Clear Animation */
    }
    /// <summary>
    /// Runs two timers each frame while bDoQuestClearAnimation is true. The first cycles the quest
    /// effect sprite above the hero every 0.2 s. The second drives a popup through five steps once
    /// at least 0.02 s has passed: place it off-screen right, slide it to the centre, hold it,
    /// slide it off left, then finish. Steps 1 and 3 keep the timer running and move every frame at
    /// 2133 units per second, so each 1280-unit slide takes about 0.6 s.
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
                // The effect is drawn 482 units above the hero's cell and follows the hero's
                // current position.
                questClearImage.transform.localPosition += new Vector3(0f, 432f + 50f, 0f);
                questClearImage.sprite = objSprites.sprQuestEffect[questClearAnimationIdx];
                questClearAnimationIdx++;
                if (questClearAnimationIdx >= StoryModeScene.MAX_CHAR_SPRITE)
                {
                    questClearAnimationIdx = 0;
                }
            }

            timePassedForQuestCompleteAnimation += Time.deltaTime;
            if (timePassedForQuestCompleteAnimation >= 0.02f)
            {
                if (questCompleteAnimationStep == 0)
                {
                    questClearPopUpImage.transform.localPosition = new Vector3(1280f, 152f, 0f);

                    questCompleteAnimationStep += 1;

                    timePassedForQuestCompleteAnimation = 0f;
                    questCompleteMoveCount = 0;
                }
                else if (questCompleteAnimationStep == 1)
                {
                    questCompleteMoveCount++;

                    float xPos = questClearPopUpImage.transform.localPosition.x;
                    xPos -= 2133f * Time.deltaTime;
                    // Clamps the popup to x = 0 so it stops exactly at the centre even if a large
                    // frame time would overshoot.
                    if (xPos <= 0f)
                    {
                        xPos = 0f;
                        questClearPopUpImage.transform.localPosition = new Vector3(xPos, 152f, 0f);
                        questCompleteAnimationStep += 1;

                        timePassedForQuestCompleteAnimation = 0f;
                        questCompleteMoveCount = 0;
                    }
                    questClearPopUpImage.transform.localPosition = new Vector3(xPos, 152f, 0f);
                }
                else if (questCompleteAnimationStep == 2)
                {
                    // On the last phase the popup stays in step 2. After 1 s the star panel fades
                    // in once, guarded by questCompleteMoveCount, and the coroutine does not
                    // advance to IncreasePhaseAndCheckLevelClear from here.
                    if (gameInfo.phaseCount.Count == gameInfo.phase && timePassedForQuestCompleteAnimation > 1f && questCompleteMoveCount == 0)
                    {
                        questCompleteMoveCount++;
                        if (gameInfo.phaseCount.Count == gameInfo.phase)
                        {
                            //If Chapter Clear
                            questCompleteBGPanel.transform.FindChild("StageClearStarPanel").GetComponent<CanvasGroup>().alpha = 1f;
                            questCompleteBGPanel.transform.FindChild("StageClearStarPanel").GetComponent<CanvasGroup>().blocksRaycasts = true;
                        }
                        questCompleteStarBGImagePanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(0.5f);
                        questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(1f);
                    }

                    // On an earlier phase the popup holds for 1 s and then slides away.
                    if (gameInfo.phaseCount.Count != gameInfo.phase)
                    {
                        if (timePassedForQuestCompleteAnimation > 1f)
                        {
                            questCompleteAnimationStep += 1;
                            timePassedForQuestCompleteAnimation = 0f;
                            questCompleteMoveCount = 0;
                        }
                    }

                }
                else if (questCompleteAnimationStep == 3)
                {
                    questCompleteMoveCount++;
                    float xPos = questClearPopUpImage.transform.localPosition.x;
                    xPos -= 2133f * Time.deltaTime;
                    questClearPopUpImage.transform.localPosition = new Vector3(xPos, 152f, 0f);
                    if (xPos <= -1280f)
                    {
                        questCompleteAnimationStep += 1;

                        timePassedForQuestCompleteAnimation = 0f;
                        questCompleteMoveCount = 0;
                    }
                }
                else if (questCompleteAnimationStep == 4)
                {
                    // Stops the loop, resets the popup to its off-screen start and advances the
                    // phase; the effect image is parked after the loop exits.
                    bDoQuestClearAnimation = false;
                    questClearPopUpImage.transform.localPosition = new Vector3(1280f, 152f, 0f);
                    HideQuestClearBGPanel();
                    IncreasePhaseAndCheckLevelClear();
                }
            }
        }
        questClearImage.transform.localPosition = new Vector3(-880f, 15f);
    }
}
