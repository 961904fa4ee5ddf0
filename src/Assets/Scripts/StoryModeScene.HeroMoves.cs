/*
 * Drives the hero's grid movement in story mode, along with some scene UI helpers. A
 * MoveUp/Down/Left/Right command picks a target cell by scanning the row or column for the first
 * cell the hero cannot enter, wrapping at the map edges. It then moves the C monsters the same way
 * and starts MoveToNewPosition. MoveToNewPosition advances the hero one cell per call and restarts
 * itself until the hero reaches the target, meets a monster or keeps looping. On arrival it starts
 * DoHeroStopAnimation; HeroStopAnimationCR plays a small bounce and then starts
 * DoActionAtNewPosition. While isMoving is set, a new command is only stored in nextMove.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public partial class StoryModeScene : MonoBehaviour
{
    #region Hero stop animation
    /// <summary>
    /// Runs once per frame while bDoHeroStopAnimation holds, advancing heroStopAnimationStep each
    /// time at least 0.02 s has built up. The stages are: push 6 units past the cell, hold 0.1 s,
    /// come back 3, 2, then 1 units over three ticks, then snap to the cell. The dir argument is
    /// only handed on to DoActionAtNewPosition after the loop, and heroStopAnimationStep is left at
    /// 3 on exit.
    /// </summary>
    IEnumerator HeroStopAnimationCR(DIRECTION dir)
    {
        while (bDoHeroStopAnimation)
        {
            yield return new WaitForSeconds(0f);
            timePassedForHeroStopAnimation += Time.deltaTime;
            if (timePassedForHeroStopAnimation >= 0.02f)
            {
                if (heroStopAnimationStep == 0)
                {
                    // move to backward direction
                    float x = characterImage.transform.localPosition.x;
                    float y = characterImage.transform.localPosition.y;

                    // Offsets use the same axes as MoveToNewPosition, where Up raises y, so this
                    // pushes the hero further along the move it just finished.
                    if (lastMove == DIRECTION.Up)
                        y += 6f;
                    else if (lastMove == DIRECTION.Down)
                        y -= 6f;
                    else if (lastMove == DIRECTION.Left)
                        x -= 6f;
                    else if (lastMove == DIRECTION.Right)
                        x += 6f;

                    characterImage.transform.localPosition = new Vector3(x, y);
                    heroStopAnimationStep++;
                    // Resetting the timer makes the hold in step 1 count from this push.
                    timePassedForHeroStopAnimation = 0f;
                }
                else if (heroStopAnimationStep == 1)
                {
                    // wait for 0.1s
                    if (timePassedForHeroStopAnimation >= 0.1f)
                    {
                        heroStopAnimationStep++;
                        timePassedForHeroStopAnimation = 0f;
                    }
                }
                else if (heroStopAnimationStep == 2)
                {
                    // move to forward direction
                    float x = characterImage.transform.localPosition.x;
                    float y = characterImage.transform.localPosition.y;

                    // heroStopOverMoveCount 0, 1, 2 gives steps of 3, 2 and 1 units, undoing the
                    // 6-unit push. The timer is not reset between these ticks, so after the first
                    // one they run on consecutive frames.
                    for (int i = 0; i < (3 - heroStopOverMoveCount); i++)
                    {
                        if (lastMove == DIRECTION.Up)
                            y -= 1;
                        else if (lastMove == DIRECTION.Down)
                            y += 1;
                        else if (lastMove == DIRECTION.Left)
                            x += 1;
                        else if (lastMove == DIRECTION.Right)
                            x -= 1;
                    }

                    characterImage.transform.localPosition = new Vector3(x, y);

                    heroStopOverMoveCount++;

                    if (heroStopOverMoveCount > 2)
                    {
                        heroStopAnimationStep++;
                        heroStopOverMoveCount = 0;
                        timePassedForHeroStopAnimation = 0f;
                    }
                }
                else if (heroStopAnimationStep == 3)
                {
                    // move to correct position
                    characterImage.transform.localPosition = GetPositionByGameMapIndex(gameInfo.charPos.Y, gameInfo.charPos.X);
                    bDoHeroStopAnimation = false;
                }

            }
        }
        // Starts only after the bounce completes, so the landing action sees the hero back at its
        // grid position.
        StartCoroutine(DoActionAtNewPosition(dir));
    }

    /// <summary>
    /// Fades characterImage in and out with Mathf.PingPong(Time.time, 1), a 0→1→0 alpha cycle every
    /// 2 s, for as long as bJustRevivedBefore stays true. MoveToNewPosition clears that flag on an
    /// infinite-move game over. Full opacity is restored after the loop.
    /// </summary>
    IEnumerator UnbeatableAnimationCR()
    {
        while (bJustRevivedBefore == true)
        {
            yield return new WaitForSeconds(0f);
            characterImage.color = new Color(1f, 1f, 1f, Mathf.PingPong(Time.time, 1));
        }
        characterImage.color = new Color(1f, 1f, 1f, 1f);
    }
    #endregion

    /// <summary>
    /// Flashes sprInfinite above the hero for 0.4 s, then returns the slot to the transparent
    /// sprite. In chapter 1, levels 3 to 7, it also shows the StopOnly tutorial text.
    /// MoveToNewPosition starts it when the hero passes over an uncollected quest item without
    /// stopping there.
    /// </summary>
    IEnumerator ShowExclamationMark()
    {
        characterInfiniteImage.sprite = objSprites.sprInfinite;
        if (gameInfo.chapter == 1 && gameInfo.level >= 3 && gameInfo.level <= 7)
            ShowTutorialHelpText(TUTORIALTEXT.StopOnly);
        yield return new WaitForSeconds(0.4f);
        characterInfiniteImage.sprite = objSprites.sprAlpha;
    }

    private void SetPlayTimeSlow()
    {
    }

    private void ResetPlayTime()
    {
        // Invoke finds SetTutorialHelpText by name on this component after 5 s, so renaming that
        // method breaks the call without a compile error.
        Invoke("SetTutorialHelpText", 5f);
    }

    #region Hero Animation related
    /// <summary>
    /// Moves the hero one cell and then restarts itself, so one command becomes a chain of
    /// coroutines, one per cell; originPosX/Y and the target stay the same through the chain. A
    /// finite move ends when a call finds the hero already on the target. An infinite move skips
    /// that check, so here only a monster hit ends its chain.
    /// </summary>
    IEnumerator MoveToNewPosition(int originPosX, int originPosY, int targetPosX, int targetPosY, DIRECTION dir, bool isInfiniteMove = false)
    {
        // for movers
        while (IsAllMonsterBMovingFinished() == false)
        {
            // Each step waits here until every B monster has finished moving, so the hero's step
            // never overlaps a B monster's slide.
            yield return new WaitForSeconds(0f);
        }

        isMoving = true;

        // Pause before the step: with smoothnessValue 3 it is 0.1/2/3 ≈ 0.0167 s, and with 1 it is
        // 0.1 s. With the two 0.0333 s slide frames below, one cell at smoothness 3 takes about
        // 0.083 s.
        float delay = smoothnessValue > 1 ? (0.1f / (smoothnessValue - 1)) / smoothnessValue : (0.1f / smoothnessValue);
        yield return new WaitForSeconds(delay);

        if (isInfiniteMove == false)
        {
            // The target is checked before moving, so the last call of a chain only starts the
            // stop animation; isMoving is not cleared here.
            if (gameInfo.charPos.Y == targetPosY && gameInfo.charPos.X == targetPosX)
            {
                StartCoroutine(DoHeroStopAnimation(dir));
                yield break;
            }
        }

        // heroStepCount cycles 1, 2, 3, 4, 1…, so Move1 and Move2 alternate on every other cell.
        if (heroStepCount == 1) efManager.PlayEffect(EF.Effect.Move1);
        else if (heroStepCount == 3) efManager.PlayEffect(EF.Effect.Move2);
        heroStepCount = heroStepCount == 4 ? 1 : heroStepCount + 1;

        // The start position is taken before charPos changes, because the slide below offsets from
        // it.
        Vector3 currentPosV3 = GetPositionByGameMapIndex(gameInfo.charPos.Y, gameInfo.charPos.X);

        if (dir == DIRECTION.Up) gameInfo.charPos.Y -= 1;
        else if (dir == DIRECTION.Down) gameInfo.charPos.Y += 1;
        else if (dir == DIRECTION.Left)
        {
            gameInfo.charPos.X -= 1;
            // Left and right also turn the sprite, and the 180° Y rotation mirrors it for right.
            // Up and down keep the current facing.
            characterImage.transform.localEulerAngles = new Vector3(0, 0, 0);
        }
        else if (dir == DIRECTION.Right)
        {
            gameInfo.charPos.X += 1;
            characterImage.transform.localEulerAngles = new Vector3(0, 180f, 0);
        }

        // tunnel
        gameInfo.charPos.Y = (gameInfo.charPos.Y < gameInfo.mapTopIdx) ? gameInfo.mapBottomIdx : gameInfo.charPos.Y;
        gameInfo.charPos.Y = (gameInfo.charPos.Y > gameInfo.mapBottomIdx) ? gameInfo.mapTopIdx : gameInfo.charPos.Y;

        gameInfo.charPos.X = (gameInfo.charPos.X < gameInfo.mapLeftIdx) ? gameInfo.mapRightIdx : gameInfo.charPos.X;
        gameInfo.charPos.X = (gameInfo.charPos.X > gameInfo.mapRightIdx) ? gameInfo.mapLeftIdx : gameInfo.charPos.X;

        // Only intermediate cells are checked. When the hero passes a cell marked "P" plus the
        // current phase that holds an uncollected quest item, the exclamation mark flashes.
        if (gameInfo.charPos.Y != targetPosY || gameInfo.charPos.X != targetPosX)
            if (gameInfo.mapInfo[gameInfo.charPos.Y, gameInfo.charPos.X].Equals("P" + gameInfo.phase))
            {
                for (int i = 0; i < gameInfo.questItemArrY.Count; i++)
                {
                    if (gameInfo.questItemCollectedStatus[i] == StoryModeGameInfo.QUESTITEMSTATUS.COLLECTED) continue;
                    if (gameInfo.questItemArrY[i] == gameInfo.charPos.Y && gameInfo.questItemArrX[i] == gameInfo.charPos.X)
                        StartCoroutine(ShowExclamationMark());
                }
            }


        // If the previous cell was an "e" cell, the hero stays invisible during the slide.
        // Otherwise the sprite is picked by facing (back sprites after an up move) and by the hair
        // band purchase.
        if (!isMovingOnEmpty)
        {
            if (!bCharMoveUp)
                characterImage.sprite = bHairBandPurchased ? objSprites.sprHeroHB[charAnimationIdx] : objSprites.sprHero[charAnimationIdx];
            else
                characterImage.sprite = bHairBandPurchased ? objSprites.sprHeroBackHB[charAnimationIdx] : objSprites.sprHeroBack[charAnimationIdx];
        }
        // This is the grid target after wrapping; the slide overwrites only its moving axis, so
        // the other axis keeps the target cell's value.
        Vector3 targetPosV3 = GetPositionByGameMapIndex(gameInfo.charPos.Y, gameInfo.charPos.X);

        int charSmoothMovingIdx = 0;
        // Draws smoothnessValue − 1 in-between frames, each 54/smoothnessValue units further from
        // the start; with 3 these are 18 and 36 units, and the snap below covers the rest. On a
        // wrap, the frames still slide outward past the old edge before the snap jumps to the far
        // side.
        while (charSmoothMovingIdx < smoothnessValue - 1)
        {
            charSmoothMovingIdx++;
            if (dir == DIRECTION.Up) targetPosV3.y = currentPosV3.y + (54f / smoothnessValue) * charSmoothMovingIdx;
            else if (dir == DIRECTION.Down) targetPosV3.y = currentPosV3.y - (54f / smoothnessValue) * charSmoothMovingIdx;
            else if (dir == DIRECTION.Left) targetPosV3.x = currentPosV3.x - (54f / smoothnessValue) * charSmoothMovingIdx;
            else if (dir == DIRECTION.Right) targetPosV3.x = currentPosV3.x + (54f / smoothnessValue) * charSmoothMovingIdx;

            characterImage.transform.localPosition = targetPosV3;
            // The infinite/exclamation image follows 45 units above the hero.
            characterInfiniteImage.transform.localPosition = new Vector3(targetPosV3.x, targetPosV3.y + 45f);
            yield return new WaitForSeconds((0.1f / smoothnessValue));
        }

        // The snap places the hero exactly on the cell, whatever the in-between frames reached.
        characterImage.transform.localPosition = GetPositionByGameMapIndex(gameInfo.charPos.Y, gameInfo.charPos.X);
        characterInfiniteImage.transform.localPosition = new Vector3(characterImage.transform.localPosition.x, characterImage.transform.localPosition.y + 45f);

        // if there is a stone below the hero position, show the lower mask
        if (gameInfo.charPos.Y < gameInfo.mapBottomIdx && objImages[gameInfo.charPos.Y + 1, gameInfo.charPos.X].sprite == sprStone)
        {
            // A stone directly below is detected by the sprite shown in that cell, and the check
            // is skipped on the bottom row. Then the mask pair shows the stone sprite; otherwise
            // both images are transparent.
            characterLowerMaskImageParent.sprite = objSprites.sprWhiteMask;
            characterLowerMaskImage.sprite = sprStone;
        }
        else
        {
            characterLowerMaskImageParent.sprite = objSprites.sprAlpha;
            characterLowerMaskImage.sprite = objSprites.sprAlpha;
        }

        // The mask is positioned on every step at the cell below, raised 26 units, even on the
        // bottom row where it is transparent.
        characterLowerMaskImageParent.transform.localPosition = GetPositionByGameMapIndex(gameInfo.charPos.Y + 1, gameInfo.charPos.X);
        characterLowerMaskImageParent.transform.localPosition += new Vector3(0, 26f, 0f);

        // An "e" cell hides the hero and sets isMovingOnEmpty, which the next step reads to keep
        // the hero hidden until it lands on a non-"e" cell.
        if (gameInfo.mapInfo[gameInfo.charPos.Y, gameInfo.charPos.X].Equals("e"))
        {
            isMovingOnEmpty = true;
            characterImage.sprite = objSprites.sprAlpha;
        }
        else
        {
            isMovingOnEmpty = false;
            if (!bCharMoveUp)
                characterImage.sprite = bHairBandPurchased ? objSprites.sprHeroHB[charAnimationIdx] : objSprites.sprHero[charAnimationIdx];
            else
                characterImage.sprite = bHairBandPurchased ? objSprites.sprHeroBackHB[charAnimationIdx] : objSprites.sprHeroBack[charAnimationIdx];
        }

        // An A monster collides whenever it is alive and on the hero's cell; B and C monsters
        // collide only when not marked moving. Each matching monster calls ProcessMonsterHitsHero,
        // so two monsters on one cell give two calls.
        bool bMonsterHitsHero = false;
        for (int i = 0; i < gameInfo.monsterAArrY.Count; i++)
            if (gameInfo.monsterAStatus[i] == StoryModeGameInfo.MONSTERSTATUS.Alive
                && gameInfo.monsterAArrY[i] == gameInfo.charPos.Y
                && gameInfo.monsterAArrX[i] == gameInfo.charPos.X)
            {
                bMonsterHitsHero = true;
                ProcessMonsterHitsHero(dir, GameOverScript.CAUSEOFDEATH.MonsterA);
            }

        for (int i = 0; i < gameInfo.monsterBArrY.Count; i++)
        {
            if (gameInfo.monsterBStatus[i] == StoryModeGameInfo.MONSTERSTATUS.Alive
                && gameInfo.monsterBArrY[i] == gameInfo.charPos.Y
                && gameInfo.monsterBArrX[i] == gameInfo.charPos.X && isMonsterBMoving[i] == false)
            {
                bMonsterHitsHero = true;
                ProcessMonsterHitsHero(dir, GameOverScript.CAUSEOFDEATH.MonsterB);
            }
        }

        for (int i = 0; i < gameInfo.monsterCArrY.Count; i++)
        {
            if (gameInfo.monsterCStatus[i] == StoryModeGameInfo.MONSTERSTATUS.Alive
                && gameInfo.monsterCArrY[i] == gameInfo.charPos.Y
                && gameInfo.monsterCArrX[i] == gameInfo.charPos.X && isMonsterCMoving[i] == false)
            {
                bMonsterHitsHero = true;
                ProcessMonsterHitsHero(dir, GameOverScript.CAUSEOFDEATH.MonsterC);
            }
        }

        // Without a hit the next step starts at once, and StartCoroutine runs it up to its first
        // yield before the loop check below.
        if (bMonsterHitsHero == false)
            StartCoroutine(MoveToNewPosition(originPosX, originPosY, targetPosX, targetPosY, dir, isInfiniteMove));

        // Counts laps of an infinite move. The first return to the origin shows the InfiniteMove
        // tutorial in chapter 1 up to level 7. The second clears bJustRevivedBefore, which ends
        // UnbeatableAnimationCR's fade, and triggers the game over. infiniteLoopCount is not reset
        // in this method.
        if (isInfiniteMove == true && (gameInfo.charPos.X == originPosX && gameInfo.charPos.Y == originPosY))
        {
            infiniteLoopCount += 1;
            characterInfiniteImage.sprite = objSprites.sprInfinite;
            if (infiniteLoopCount == 1)
            {
                if (gameInfo.chapter == 1 && gameInfo.level <= 7)
                    ShowTutorialHelpText(TUTORIALTEXT.InfiniteMove);
            }
            else if (infiniteLoopCount == 2)
            {
                bJustRevivedBefore = false;
                DoGameOverAnimation(GameOverScript.CAUSEOFDEATH.InfiniteMove);
            }
        }
    }

    #region hero move command
    /// <summary>
    /// While a move runs, the request is only stored in nextMove. Repeating the last direction is
    /// refused with the WrongMove effect unless isContinuousMove is set. Otherwise it scans the
    /// column upward from the hero, then wraps from the bottom, for the first cell CanHeroMoveTo
    /// rejects. If there is none, the move is infinite and nextIdx stays -1.
    /// </summary>
    void MoveUp(bool isContinuousMove = false)
    {
        if (isMoving)
        {
            nextMove = DIRECTION.Up;
            return;
        }

        if (!isContinuousMove && lastMove == DIRECTION.Up)
        {
            efManager.PlayEffect(EF.Effect.WrongMove);
            return;
        }

        isMoving = true;
        bool bNotInfiniteMove = false;
        int nextIdx = -1;
        for (int i = gameInfo.charPos.Y; i >= gameInfo.mapTopIdx; i--)
        {
            if (CanHeroMoveTo(i, gameInfo.charPos.X) == false)
            {
                nextIdx = i;
                bNotInfiniteMove = true;
                break;
            }
        }
        if (bNotInfiniteMove == false)
        {
            for (int i = gameInfo.mapBottomIdx; i > gameInfo.charPos.Y; i--)
            {
                if (CanHeroMoveTo(i, gameInfo.charPos.X) == false)
                {
                    nextIdx = i;
                    bNotInfiniteMove = true;
                    break;
                }
            }
        }

        // A stone blocker makes the target the cell just before it, one step back toward the hero,
        // wrapping from the bottom row to the top; any other blocker is itself the target.
        // Example: hero at row 5 with a stone at row 2 gives target row 3.
        if (bNotInfiniteMove == true && IsStoneOnPosYX(nextIdx, gameInfo.charPos.X))
            nextIdx = (nextIdx == gameInfo.mapBottomIdx) ? gameInfo.mapTopIdx : nextIdx + 1;
            
        // A target on an "e" cell is pushed further back toward the hero until a non-"e" cell is
        // found.
        while (bNotInfiniteMove == true && gameInfo.mapInfo[nextIdx, gameInfo.charPos.X].Equals("e"))
        {
            nextIdx = (nextIdx == gameInfo.mapBottomIdx) ? gameInfo.mapTopIdx : nextIdx + 1;
        }

        // A target equal to the current row leaves no room to move, so the command is refused and
        // isMoving released. A continuous move goes on anyway, and MoveToNewPosition then goes
        // straight to the stop animation.
        if (bNotInfiniteMove == true && gameInfo.charPos.Y == nextIdx && !isContinuousMove)
        {
            efManager.PlayEffect(EF.Effect.WrongMove);
            isMoving = false;
            return;
        }

		// Only player-issued moves count toward the quest's move total.
		if (!isContinuousMove)
			SetCurrentQuestMoves(GetCurrentQuestMoves() + 1);

        // The C monsters move in the same direction on every accepted command, and their
        // coroutines start before the hero's.
        MoveMonsterUp();
        lastMove = DIRECTION.Up;
        bCharMoveUp = true;
        // Passing !bNotInfiniteMove makes MoveToNewPosition skip its target check when no blocker
        // was found.
        StartCoroutine(MoveToNewPosition(gameInfo.charPos.X, gameInfo.charPos.Y, gameInfo.charPos.X, nextIdx, DIRECTION.Up, !bNotInfiniteMove)); // target pos의 돌 여부에 따라
    }

    /// <summary>
    /// Mirror of MoveUp along increasing rows. The scan runs down to mapBottomIdx, then wraps from
    /// mapTopIdx. Backing off before a stone or "e" cell steps up one row, wrapping from the top
    /// row to the bottom.
    /// </summary>
    void MoveDown(bool isContinuousMove = false)
    {
        if (isMoving)
        {
            nextMove = DIRECTION.Down;
            return;
        }

        if (!isContinuousMove && lastMove == DIRECTION.Down)
        {
            efManager.PlayEffect(EF.Effect.WrongMove);
            return;
        }

        isMoving = true;
        bool bNotInfiniteMove = false;
        int nextIdx = -1;
        for (int i = gameInfo.charPos.Y; i <= gameInfo.mapBottomIdx; i++)
        {
            if (CanHeroMoveTo(i, gameInfo.charPos.X) == false)
            {
                nextIdx = i;
                bNotInfiniteMove = true;
                break;
            }
        }
        if (bNotInfiniteMove == false)
        {
            for (int i = gameInfo.mapTopIdx; i < gameInfo.charPos.Y; i++)
            {
                if (CanHeroMoveTo(i, gameInfo.charPos.X) == false)
                {
                    nextIdx = i;
                    bNotInfiniteMove = true;
                    break;
                }
            }
        }

        if (bNotInfiniteMove == true && IsStoneOnPosYX(nextIdx, gameInfo.charPos.X))
            nextIdx = (nextIdx == gameInfo.mapTopIdx) ? gameInfo.mapBottomIdx : nextIdx - 1;

        while (bNotInfiniteMove == true && gameInfo.mapInfo[nextIdx, gameInfo.charPos.X].Equals("e"))
        {
            nextIdx = (nextIdx == gameInfo.mapTopIdx) ? gameInfo.mapBottomIdx : nextIdx - 1;
        }

        if (bNotInfiniteMove == true && gameInfo.charPos.Y == nextIdx && !isContinuousMove)
        {
            efManager.PlayEffect(EF.Effect.WrongMove);
            isMoving = false;
            return;
        }

		if (!isContinuousMove)
			SetCurrentQuestMoves(GetCurrentQuestMoves() + 1);

        MoveMonsterDown();
        lastMove = DIRECTION.Down;
        // Down, left and right all clear bCharMoveUp, so only an upward move uses the back-facing
        // sprites.
        bCharMoveUp = false;
        StartCoroutine(MoveToNewPosition(gameInfo.charPos.X, gameInfo.charPos.Y, gameInfo.charPos.X, nextIdx, DIRECTION.Down, !bNotInfiniteMove));
    }

    /// <summary>
    /// Mirror of MoveUp along the row. It scans left to mapLeftIdx, then wraps from mapRightIdx.
    /// Backing off steps right, wrapping from the right edge to the left.
    /// </summary>
    void MoveLeft(bool isContinuousMove = false)
    {
        if (isMoving)
        {
            nextMove = DIRECTION.Left;
            return;
        }

        if (!isContinuousMove && lastMove == DIRECTION.Left)
        {
            efManager.PlayEffect(EF.Effect.WrongMove);
            return;
        }

        isMoving = true;
        bool bNotInfiniteMove = false;
        int nextIdx = -1;
        for (int i = gameInfo.charPos.X; i >= gameInfo.mapLeftIdx; i--)
        {
            if (CanHeroMoveTo(gameInfo.charPos.Y, i) == false)
            {
                nextIdx = i;
                bNotInfiniteMove = true;
                break;
            }
        }
        if (bNotInfiniteMove == false)
        {
            for (int i = gameInfo.mapRightIdx; i > gameInfo.charPos.X; i--)
            {
                if (CanHeroMoveTo(gameInfo.charPos.Y, i) == false)
                {
                    nextIdx = i;
                    bNotInfiniteMove = true;
                    break;
                }
            }
        }

        if (bNotInfiniteMove == true && IsStoneOnPosYX(gameInfo.charPos.Y, nextIdx))
            nextIdx = (nextIdx == gameInfo.mapRightIdx) ? gameInfo.mapLeftIdx : nextIdx + 1;

        while (bNotInfiniteMove == true && gameInfo.mapInfo[gameInfo.charPos.Y, nextIdx].Equals("e"))
        {
            nextIdx = (nextIdx == gameInfo.mapRightIdx) ? gameInfo.mapLeftIdx : nextIdx + 1;
        }

        if (bNotInfiniteMove == true && gameInfo.charPos.X == nextIdx && !isContinuousMove)
        {
            efManager.PlayEffect(EF.Effect.WrongMove);
            isMoving = false;
            return;
        }

		if (!isContinuousMove)
			SetCurrentQuestMoves(GetCurrentQuestMoves() + 1);

        MoveMonsterLeft();
        lastMove = DIRECTION.Left;
        bCharMoveUp = false;
        // For horizontal moves the target row is the current row and the target column is nextIdx.
        StartCoroutine(MoveToNewPosition(gameInfo.charPos.X, gameInfo.charPos.Y, nextIdx, gameInfo.charPos.Y, DIRECTION.Left, !bNotInfiniteMove));
    }

    /// <summary>
    /// Mirror of MoveLeft. It scans right to mapRightIdx, then wraps from mapLeftIdx. Backing off
    /// steps left, wrapping from the left edge to the right.
    /// </summary>
    void MoveRight(bool isContinuousMove = false)
    {
        if (isMoving)
        {
            nextMove = DIRECTION.Right;
            return;
        }

        if (!isContinuousMove && lastMove == DIRECTION.Right)
        {
            efManager.PlayEffect(EF.Effect.WrongMove);
            return;
        }

        isMoving = true;
        bool bNotInfiniteMove = false;
        int nextIdx = -1;
        for (int i = gameInfo.charPos.X; i <= gameInfo.mapRightIdx; i++)
        {
            if (CanHeroMoveTo(gameInfo.charPos.Y, i) == false)
            {
                nextIdx = i;
                bNotInfiniteMove = true;
                break;
            }
        }
        if (bNotInfiniteMove == false)
        {
            for (int i = gameInfo.mapLeftIdx; i < gameInfo.charPos.X; i++)
            {
                if (CanHeroMoveTo(gameInfo.charPos.Y, i) == false)
                {
                    nextIdx = i;
                    bNotInfiniteMove = true;
                    break;
                }
            }
        }

        if (bNotInfiniteMove == true && IsStoneOnPosYX(gameInfo.charPos.Y, nextIdx))
            nextIdx = (nextIdx == gameInfo.mapLeftIdx) ? gameInfo.mapRightIdx : nextIdx - 1;

        while (bNotInfiniteMove == true && gameInfo.mapInfo[gameInfo.charPos.Y, nextIdx].Equals("e"))
        {
            nextIdx = (nextIdx == gameInfo.mapLeftIdx) ? gameInfo.mapRightIdx : nextIdx - 1;
        }

        if (bNotInfiniteMove == true && gameInfo.charPos.X == nextIdx && !isContinuousMove)
        {
            efManager.PlayEffect(EF.Effect.WrongMove);
            isMoving = false;
            return;
        }

		if (!isContinuousMove)
			SetCurrentQuestMoves(GetCurrentQuestMoves() + 1);

        MoveMonsterRight();
        lastMove = DIRECTION.Right;
        bCharMoveUp = false;
        StartCoroutine(MoveToNewPosition(gameInfo.charPos.X, gameInfo.charPos.Y, nextIdx, gameInfo.charPos.Y, DIRECTION.Right, !bNotInfiniteMove));
    }
    #endregion
    #endregion

    #region Monster Animation related
    /// <summary>
    /// Moves every alive C monster upward using MoveUp's target rule with CanMonsterCMoveTo. A
    /// stone blocker stops it one cell short, other blockers are the target, and "e" targets back
    /// off further. All monsterCCount loop counters and moving flags are cleared before any monster
    /// coroutine starts.
    /// </summary>
    void MoveMonsterUp()
    {
        for (int i = 0; i < gameInfo.monsterCCount; i++)
        {
            monsterCInfiniteLoopCount[i] = 0;
            isMonsterCMoving[i] = false;
        }

        int monsterPosX = 0;
        int monsterPosY = 0;
        int nextIdx = 0;
        int idx = -1;

        for (int i = 0; i < gameInfo.monsterCArrY.Count; i++)
        {
            if (gameInfo.monsterCStatus[i] != StoryModeGameInfo.MONSTERSTATUS.Alive) continue;

            monsterPosX = gameInfo.monsterCArrX[i];
            monsterPosY = gameInfo.monsterCArrY[i];
            idx = i;

            // A monster with no blocker anywhere in its column makes an infinite move, passed on
            // as the last argument.
            bool bNotInfiniteMove = false;

            for (int j = monsterPosY; j >= gameInfo.mapTopIdx; j--)
            {
                if (CanMonsterCMoveTo(j, monsterPosX) == false)
                {
                    nextIdx = j;
                    bNotInfiniteMove = true;
                    break;
                }
            }
            if (bNotInfiniteMove == false)
            {
                for (int j = gameInfo.mapBottomIdx; j > monsterPosY; j--)
                {
                    if (CanMonsterCMoveTo(j, monsterPosX) == false)
                    {
                        nextIdx = j;
                        bNotInfiniteMove = true;
                        break;
                    }
                }
            }

            if (bNotInfiniteMove && IsStoneOnPosYX(nextIdx, monsterPosX))  
                nextIdx = (nextIdx == gameInfo.mapBottomIdx) ? gameInfo.mapTopIdx : nextIdx + 1;

            while (bNotInfiniteMove && gameInfo.mapInfo[nextIdx, monsterPosX].Equals("e"))
            {
                nextIdx = (nextIdx == gameInfo.mapBottomIdx) ? gameInfo.mapTopIdx : nextIdx + 1;
            }

            // else : infinite move
            StartCoroutine(MoveMonsterToNewPosition(idx, monsterPosX, monsterPosY, monsterPosX, monsterPosY, monsterPosX, nextIdx, DIRECTION.Up, !bNotInfiniteMove));
        }
    }

    /// <summary>
    /// Same as MoveMonsterUp with rows increasing; backing off steps up one row, wrapping from the
    /// top row to the bottom.
    /// </summary>
    void MoveMonsterDown()
    {
        for (int i = 0; i < gameInfo.monsterCCount; i++)
        {
            monsterCInfiniteLoopCount[i] = 0;
            isMonsterCMoving[i] = false;
        }

        int monsterPosX = 0;
        int monsterPosY = 0;
        int nextIdx = 0;
        int idx = -1;

        for (int i = 0; i < gameInfo.monsterCArrY.Count; i++)
        {
            if (gameInfo.monsterCStatus[i] != StoryModeGameInfo.MONSTERSTATUS.Alive) continue;

            monsterPosX = gameInfo.monsterCArrX[i];
            monsterPosY = gameInfo.monsterCArrY[i];
            idx = i;

            bool bNotInfiniteMove = false;

            for (int j = monsterPosY; j <= gameInfo.mapBottomIdx; j++)
            {
                if (CanMonsterCMoveTo(j, monsterPosX) == false)
                {
                    nextIdx = j;
                    bNotInfiniteMove = true;
                    break;
                }
            }
            if (bNotInfiniteMove == false)
            {
                for (int j = gameInfo.mapTopIdx; j < monsterPosY; j++)
                {
                    if (CanMonsterCMoveTo(j, monsterPosX) == false)
                    {
                        nextIdx = j;
                        bNotInfiniteMove = true;
                        break;
                    }
                }
            }

            if (bNotInfiniteMove && IsStoneOnPosYX(nextIdx, monsterPosX))
                nextIdx = (nextIdx == gameInfo.mapTopIdx) ? gameInfo.mapBottomIdx : nextIdx - 1;

            while (bNotInfiniteMove && gameInfo.mapInfo[nextIdx, monsterPosX].Equals("e"))
            {
                nextIdx = (nextIdx == gameInfo.mapTopIdx) ? gameInfo.mapBottomIdx : nextIdx - 1;
            }

            // else : infinite move
            StartCoroutine(MoveMonsterToNewPosition(idx, monsterPosX, monsterPosY, monsterPosX, monsterPosY, monsterPosX, nextIdx, DIRECTION.Down, !bNotInfiniteMove));
        }
    }

    /// <summary>
    /// Same as MoveMonsterUp along the row toward mapLeftIdx; backing off steps right, wrapping
    /// from the right edge to the left.
    /// </summary>
    void MoveMonsterLeft()
    {
        for (int i = 0; i < gameInfo.monsterCCount; i++)
        {
            monsterCInfiniteLoopCount[i] = 0;
            isMonsterCMoving[i] = false;
        }

        int monsterPosX = 0;
        int monsterPosY = 0;
        int nextIdx = 0;
        int idx = -1;

        for (int i = 0; i < gameInfo.monsterCArrY.Count; i++)
        {
            if (gameInfo.monsterCStatus[i] != StoryModeGameInfo.MONSTERSTATUS.Alive) continue;

            monsterPosX = gameInfo.monsterCArrX[i];
            monsterPosY = gameInfo.monsterCArrY[i];
            idx = i;

            bool bNotInfiniteMove = false;

            for (int j = monsterPosX; j >= gameInfo.mapLeftIdx; j--)
            {
                if (CanMonsterCMoveTo(monsterPosY, j) == false)
                {
                    nextIdx = j;
                    bNotInfiniteMove = true;
                    break;
                }
            }
            if (bNotInfiniteMove == false)
            {
                for (int j = gameInfo.mapRightIdx; j > monsterPosX; j--)
                {
                    if (CanMonsterCMoveTo(monsterPosY, j) == false)
                    {
                        nextIdx = j;
                        bNotInfiniteMove = true;
                        break;
                    }
                }
            }

            if (bNotInfiniteMove && IsStoneOnPosYX(monsterPosY, nextIdx))
                nextIdx = (nextIdx == gameInfo.mapRightIdx) ? gameInfo.mapLeftIdx : nextIdx + 1;

            while (bNotInfiniteMove && gameInfo.mapInfo[monsterPosY, nextIdx].Equals("e"))
            {
                nextIdx = (nextIdx == gameInfo.mapRightIdx) ? gameInfo.mapLeftIdx : nextIdx + 1;
            }

            // else : infinite move
            StartCoroutine(MoveMonsterToNewPosition(idx, monsterPosX, monsterPosY, monsterPosX, monsterPosY, nextIdx, monsterPosY, DIRECTION.Left, !bNotInfiniteMove));
        }
    }

    /// <summary>
    /// Same as MoveMonsterLeft toward mapRightIdx; backing off steps left, wrapping from the left
    /// edge to the right.
    /// </summary>
    void MoveMonsterRight()
    {
        for (int i = 0; i < gameInfo.monsterCCount; i++)
        {
            monsterCInfiniteLoopCount[i] = 0;
            isMonsterCMoving[i] = false;
        }

        int monsterPosX = 0;
        int monsterPosY = 0;
        int nextIdx = 0;
        int idx = -1;

        for (int i = 0; i < gameInfo.monsterCArrY.Count; i++)
        {
            if (gameInfo.monsterCStatus[i] != StoryModeGameInfo.MONSTERSTATUS.Alive) continue;

            monsterPosX = gameInfo.monsterCArrX[i];
            monsterPosY = gameInfo.monsterCArrY[i];
            idx = i;

            bool bNotInfiniteMove = false;

            for (int j = monsterPosX; j <= gameInfo.mapRightIdx; j++)
            {
                if (CanMonsterCMoveTo(monsterPosY, j) == false)
                {
                    nextIdx = j;
                    bNotInfiniteMove = true;
                    break;
                }
            }
            if (bNotInfiniteMove == false)
            {
                for (int j = gameInfo.mapLeftIdx; j < monsterPosX; j++)
                {
                    if (CanMonsterCMoveTo(monsterPosY, j) == false)
                    {
                        nextIdx = j;
                        bNotInfiniteMove = true;
                        break;
                    }
                }
            }

            if (bNotInfiniteMove && IsStoneOnPosYX(monsterPosY, nextIdx))
                nextIdx = (nextIdx == gameInfo.mapLeftIdx) ? gameInfo.mapRightIdx : nextIdx - 1;

            while (bNotInfiniteMove && gameInfo.mapInfo[monsterPosY, nextIdx].Equals("e"))
            {
                nextIdx = (nextIdx == gameInfo.mapLeftIdx) ? gameInfo.mapRightIdx : nextIdx - 1;
            }

            // else : infinite move
            StartCoroutine(MoveMonsterToNewPosition(idx, monsterPosX, monsterPosY, monsterPosX, monsterPosY, nextIdx, monsterPosY, DIRECTION.Right, !bNotInfiniteMove));
        }
    }
    #endregion

    public void RefreshSmoothnessValue()
    {
        // Falls back to 3 when nothing is stored. MoveToNewPosition reads the value on each step,
        // so a change applies from the next cell.
        smoothnessValue = SecuredPlayerPrefs.GetInt("SmoothnessValue", 3);
    }

    #region menu
    public void SetStopDetectGesture(bool bStop)
    {
        stopDetectGesture = bStop;
        // Re-enabling gestures also turns bDoFrameAnimation back on, while disabling leaves it as
        // it is.
        if (bStop == false) bDoFrameAnimation = true;
    }

    /// <summary>
    /// Ignored while the menu is open or the hero is moving. The flag is set before the panel
    /// exists, so repeated taps during loading do nothing.
    /// </summary>
    public void OnMenuButtonClicked()
    {
        if (isMenuPanelShowing)
            return;

        if (isMoving)
            return;
        
        isMenuPanelShowing = true;

        efManager.PlayEffect(EF.Effect.Select);

        loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();
        this.StartCoroutine(CallMenuPanel("SETTINGS"));
    }

    IEnumerator CallMenuPanel(string defaultPanelName = "SETTINGS")
    {
        GameObject obj;
        // The prefab is created unparented and attached to Canvas a frame later with
        // worldPositionStays false, so it takes the canvas layout. The name "MenuPanel" is what
        // OnMenuClosed finds it by.
        obj = Instantiate(Resources.Load<GameObject>("Prefabs/MenuPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity);

        yield return new WaitForEndOfFrame();

        obj.transform.SetParent(GameObject.Find("Canvas").transform, false);
        obj.name = "MenuPanel";

        MenuScript ms = obj.transform.FindChild("MenuManager").GetComponent<MenuScript>();
        // Binding and showing wait until MenuScript reports Initialized, and the loading panel
        // stays up until then.
        while (ms.Initialized == false)
        {
            yield return new WaitForSeconds(0);
        }
        ms.BindGameScene();
        ms.ShowMenuPanel(defaultPanelName);

        loadingPanel.GetComponent<LoadingScript>().StopLoadingPanelImmediate();
    }

    public void OnMenuClosed()
    {
        GameObject menuPanel = GameObject.Find("MenuPanel");
        // Destroys the panel found by name and frees the menu flag so the button works again.
        Destroy(menuPanel);

        isMenuPanelShowing = false;

        // in order to apply IAP things
        UpdateQuestInfoPanel();
    }
    #endregion

    #region UI/UX related
    /// <summary>
    /// Shows the quest-clear background centred and blocking input, places the pop-up image at x
    /// 1280, and keeps the star panel invisible and non-interactive.
    /// </summary>
    private void ShowQuestClearBGPanel()
    {
        questCompleteBGPanel.gameObject.SetActive(true);
        questCompleteBGPanel.alpha = 1;
        questCompleteBGPanel.transform.localPosition = Vector3.zero;
        questCompleteBGPanel.blocksRaycasts = true;

        questClearPopUpImage.transform.localPosition = new Vector3(1280f, 152f, 0f);

        questCompleteBGPanel.transform.FindChild("StageClearStarPanel").GetComponent<CanvasGroup>().alpha = 0;
        questCompleteBGPanel.transform.FindChild("StageClearStarPanel").GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    /// <summary>
    /// Reverses ShowQuestClearBGPanel: the panel becomes transparent, moves 1280 units down, stops
    /// blocking raycasts, and is deactivated.
    /// </summary>
    private void HideQuestClearBGPanel()
    {
        questCompleteBGPanel.alpha = 0;
        questCompleteBGPanel.transform.localPosition = new Vector3(0, -1280f, 0);
        questCompleteBGPanel.blocksRaycasts = false;
        questCompleteBGPanel.gameObject.SetActive(false);
    }

    private void ShowLowerInfoPanel()
    {
        GameObject.Find("LowerInfoPanel").GetComponent<CanvasGroup>().alpha = 1f;
        // Also sets the ModeText next to the quest list to the localized STORY_TITLE string.
        questListPanel[0].transform.parent.FindChild("ModeText").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_TITLE");
    }

    private void HideLowerInfoPanel()
    {
        GameObject.Find("LowerInfoPanel").GetComponent<CanvasGroup>().alpha = 0f;
    }

    private void ShowUpperMenuPanel()
    {
        GameObject.Find("UpperMenuPanel").GetComponent<CanvasGroup>().alpha = 1f;
    }

    private void HideUpperMenuPanel()
    {
        GameObject.Find("UpperMenuPanel").GetComponent<CanvasGroup>().alpha = 0f;
    }
    public void GoMainScene()
    {
        // The loading panel is shown first; LoadScene then switches to the Main scene after 1 s.
        loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();
        this.StartCoroutine(LoadScene("Main", 1f));
    }
    #endregion
}
