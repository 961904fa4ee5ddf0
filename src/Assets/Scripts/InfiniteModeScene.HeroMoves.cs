/*
 * Drives the hero's sliding moves on the infinite-mode grid, and also the goblin-shop and treasure
 * panels. A MoveUp, MoveDown, MoveLeft or MoveRight call scans the hero's column or row for the
 * cell where the slide ends and calls the matching monster move. It then starts MoveToNewPosition,
 * which advances one cell and starts a fresh copy of itself until it reaches that cell or hits a
 * monster; when no stop cell exists, it keeps going around the wrapping map. Arrival starts
 * DoHeroStopAnimation, and HeroStopAnimationCR plays a bump before starting DoActionAtNewPosition.
 * While the shared isMoving flag is set, move calls only record a request in nextMove.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public partial class InfiniteModeScene : MonoBehaviour {
    /// <summary>
    /// Each loop waits one frame, adds Time.deltaTime, and does nothing until 0.02 s have built up.
    /// The timer is reset only when a step changes, so a step that stays active (step 2) repeats on
    /// consecutive frames once it is past the gate. Only step 3 clears bDoHeroStopAnimation, so the
    /// flag and heroStopAnimationStep must be set before this runs. The bump follows lastMove; dir
    /// is only passed on.
    /// </summary>
    IEnumerator HeroStopAnimationCR(DIRECTION dir) {
        while(bDoHeroStopAnimation) {
            // WaitForSeconds(0) resumes on a later frame, so this loop polls about once per frame.
            yield return new WaitForSeconds(0.0f);

            timePassedForHeroStopAnimation += Time.deltaTime;

            if(timePassedForHeroStopAnimation >= 0.02f) {
                // 스탑 애니메이션 0
                if(heroStopAnimationStep == 0) {
                    // 현재 위치에서 조금 더 이동
                    float posX = characterImage.transform.localPosition.x;
                    float posY = characterImage.transform.localPosition.y;
                    // Overshoots 6 units past the cell in the direction of the last move, then
                    // resets the timer so that step 1 measures its pause from this moment.
                    switch(lastMove) {
                        case DIRECTION.Up: posY += 6.0f; break;
                        case DIRECTION.Down: posY -= 6.0f; break;
                        case DIRECTION.Left: posX -= 6.0f; break;
                        case DIRECTION.Right: posX += 6.0f; break;
                    }
                    characterImage.transform.localPosition = new Vector3(posX, posY);

                    heroStopAnimationStep++;
                    timePassedForHeroStopAnimation = 0.0f;
                }
                // 스탑 애니메이션 1
                else if(heroStopAnimationStep == 1) {
                    // Holds the overshoot for 0.1 s. The outer 0.02 s gate is always already
                    // passed whenever this test can be true.
                    if(timePassedForHeroStopAnimation >= 0.1f) {
                        heroStopAnimationStep++;
                        timePassedForHeroStopAnimation = 0.0f;
                    }
                }
                // 스탑 애니메이션 2
                else if(heroStopAnimationStep == 2) {
                    // 3회에 걸쳐 원래 위치로 이동
                    float posX = characterImage.transform.localPosition.x;
                    float posY = characterImage.transform.localPosition.y;
                    // Pulls back 3, then 2, then 1 units as heroStopOverMoveCount goes 0, 1, 2.
                    // That is 6 in total, which undoes the 6-unit overshoot of step 0.
                    for(int i = 0; i < 3 - heroStopOverMoveCount; i ++) {
                        switch(lastMove) {
                            case DIRECTION.Up: posY -= 1.0f; break;
                            case DIRECTION.Down: posY += 1.0f; break;
                            case DIRECTION.Left: posX += 1.0f; break;
                            case DIRECTION.Right: posX -= 1.0f; break;
                        }
                    }
                    characterImage.transform.localPosition = new Vector3(posX, posY);

                    heroStopOverMoveCount++;
                    // After the third pull the counter is cleared, so the next stop bump starts
                    // again from 3 units.
                    if(heroStopOverMoveCount > 2) {
                        heroStopAnimationStep++;
                        heroStopOverMoveCount = 0;
                        timePassedForHeroStopAnimation = 0.0f;
                    }
                }
                // 스탑 애니메이션 3
                else if(heroStopAnimationStep == 3) {
                    // Snaps to the exact grid position of charPos so that no float drift from the
                    // bump remains, then ends the loop.
                    characterImage.transform.localPosition = GetPositionByGameMapIndex(gameInfo.charPos.Y, gameInfo.charPos.X);

                    bDoHeroStopAnimation = false;
                }
            }
        }

        // Runs only after the loop exits, so the action at the new cell waits until the bump has
        // fully played.
        StartCoroutine(DoActionAtNewPosition(dir));
    }

    /// <summary>
    /// Moves the hero exactly one cell per call, then starts another copy with the same arguments,
    /// so a slide is a chain of coroutines rather than one loop. origin is where the slide began
    /// and target is the cell to stop on. With isInfiniteMove the target is ignored, and this
    /// method ends the chain only on a monster hit. charPos is changed before the visual tween, so
    /// every check after the tween sees the new cell.
    /// </summary>
    IEnumerator MoveToNewPosition(int originPosX, int originPosY, int targetPosX, int targetPosY, DIRECTION dir, bool isInfiniteMove = false) {
        // Waits until all B monsters have finished their own moves, so the collision checks at the
        // end compare settled positions.
        while(!IsAllMonsterBMovingFinished()) {
            yield return new WaitForSeconds(0.0f);
        }

        // 이동중 표시
        isMoving = true;

        // Pause before each step. With smoothnessValue 5 it is 0.1 / 4 / 5 = 0.005 s; with 1 it
        // takes the second form, 0.1 s, and does not divide by zero.
        float delay = (smoothnessValue > 1) ? (0.1f / (smoothnessValue-1) / smoothnessValue) : (0.1f / smoothnessValue);
        yield return new WaitForSeconds(delay);

        // 길을 막고 있는 곳 좌표 도착시 스탑 애니메이션 후 새로운 좌표로 이동
        if(!isInfiniteMove) {
            // The target is tested before moving, so the hero ends on the target cell itself. The
            // step that arrives there starts the next copy, and that copy sees the match and plays
            // the stop bump instead of moving.
            if(gameInfo.charPos.Y == targetPosY && gameInfo.charPos.X == targetPosX) {
                StartCoroutine(DoHeroStopAnimation(dir));
                yield break;
            }
        }

        // 발자국 소리 재생
        if(heroStepCount == 1 || heroStepCount == 3) {
            // heroStepCount cycles 1, 2, 3, 4, 1. A sound plays only on 1 and 3, so every other
            // cell is silent and the two step sounds alternate.
            if(heroStepCount == 1) efManager.PlayEffect(EF.Effect.Move1);
            else if(heroStepCount == 3) efManager.PlayEffect(EF.Effect.Move2);
        }
        heroStepCount = (heroStepCount == 4) ? 1 : heroStepCount + 1;

        // Captured before charPos changes, so the tween below starts from the old cell.
        Vector3 currentPosV3 = GetPositionByGameMapIndex(gameInfo.charPos.Y, gameInfo.charPos.X);

        // Left and Right also set the facing: a y rotation of 180 mirrors the sprite for Right,
        // and 0 restores it for Left. Up and Down keep whatever facing was last set.
        switch(dir) {
            case DIRECTION.Up: gameInfo.charPos.Y--; break;
            case DIRECTION.Down: gameInfo.charPos.Y++; break;
            case DIRECTION.Left:
                gameInfo.charPos.X--;
                characterImage.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
                break;
            case DIRECTION.Right:
                gameInfo.charPos.X++;
                characterImage.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                break;
       }

        // Wraps the map: stepping past an edge lands on the opposite edge. For example, moving up
        // from mapTopIdx gives mapBottomIdx. Only one test per axis can fire, since the hero moves
        // a single cell.
        gameInfo.charPos.Y = (gameInfo.charPos.Y < gameInfo.mapTopIdx) ? gameInfo.mapBottomIdx : gameInfo.charPos.Y;
        gameInfo.charPos.Y = (gameInfo.charPos.Y > gameInfo.mapBottomIdx) ? gameInfo.mapTopIdx : gameInfo.charPos.Y;
        gameInfo.charPos.X = (gameInfo.charPos.X < gameInfo.mapLeftIdx) ? gameInfo.mapRightIdx : gameInfo.charPos.X;
        gameInfo.charPos.X = (gameInfo.charPos.X > gameInfo.mapRightIdx) ? gameInfo.mapLeftIdx : gameInfo.charPos.X;

        // 공중에(e) 있지 않은 경우
        if(!isMovingOnEmpty) {
            // 스프라이트 재설정
            if(!bCharMoveUp) {
                // Restores a visible hero sprite unless the previous cell was empty. The back-view
                // set is used while bCharMoveUp is set, and the headband variants while
                // bHairBandPurchased is set.
                characterImage.sprite = (bHairBandPurchased) ? objSprites.sprHeroHB[charAnimationIdx] : objSprites.sprHero[charAnimationIdx];
            }
            else {
                characterImage.sprite = (bHairBandPurchased) ? objSprites.sprHeroBackHB[charAnimationIdx] : objSprites.sprHeroBack[charAnimationIdx];
            }
        }

        // The loop below overwrites only the moving axis, measured from the old cell. On a wrap
        // step the tween therefore moves outward past the edge, and the snap afterwards puts the
        // hero on the far side.
        Vector3 targetPosV3 = GetPositionByGameMapIndex(gameInfo.charPos.Y, gameInfo.charPos.X);
        int charSmoothMovingIdx = 0;
        // Draws smoothnessValue - 1 in-between frames, each 54 / smoothnessValue apart. With 3,
        // the offsets are 18 and 36, and the snap below covers the last third. A value of 1 or
        // less skips the tween and jumps straight to the cell.
        while(charSmoothMovingIdx < smoothnessValue - 1) {
            charSmoothMovingIdx++;

            switch(dir) {
                case DIRECTION.Up: targetPosV3.y = currentPosV3.y + (54.0f / smoothnessValue * charSmoothMovingIdx); break;
                case DIRECTION.Down: targetPosV3.y = currentPosV3.y - (54.0f / smoothnessValue * charSmoothMovingIdx); break;
                case DIRECTION.Left: targetPosV3.x = currentPosV3.x - (54.0f / smoothnessValue * charSmoothMovingIdx); break;
                case DIRECTION.Right: targetPosV3.x = currentPosV3.x + (54.0f / smoothnessValue * charSmoothMovingIdx); break;
            }

            characterImage.transform.localPosition = targetPosV3;
            // The infinite-loop marker trails 45 units above the hero on every frame of the tween.
            characterInfiniteImage.transform.localPosition = new Vector3(targetPosV3.x, targetPosV3.y + 45.0f);

            // delay
            yield return new WaitForSeconds(0.1f / smoothnessValue);
        }
        // Snaps to the exact cell so that rounding in the tween cannot build up over a long slide.
        characterImage.transform.localPosition = GetPositionByGameMapIndex(gameInfo.charPos.Y, gameInfo.charPos.X);

        characterInfiniteImage.transform.localPosition = new Vector3(characterImage.transform.localPosition.x, characterImage.transform.localPosition.y + 45.0f);

        // 돌 뒤에서 안보이도록 마스킹 : 하단 스톤 재설정
        if(gameInfo.charPos.Y < gameInfo.mapBottomIdx && objImages[gameInfo.charPos.Y + 1, gameInfo.charPos.X].sprite == sprStone) {
            characterLowerMaskImageParent.sprite = objSprites.sprWhiteMask;
            characterLowerMaskImage.sprite = objImages[gameInfo.charPos.Y + 1, gameInfo.charPos.X].sprite;
        }
        else {
            characterLowerMaskImageParent.sprite = objSprites.sprAlpha;
            characterLowerMaskImage.sprite = objSprites.sprAlpha;
        }
        // The mask follows the cell below the hero, raised 23 units.
        characterLowerMaskImageParent.transform.localPosition = GetPositionByGameMapIndex(gameInfo.charPos.Y + 1, gameInfo.charPos.X);
        characterLowerMaskImageParent.transform.localPosition += new Vector3(0.0f, 23.0f, 0.0f);

        // 이동한 위치가 공중
        if(gameInfo.mapInfo[gameInfo.charPos.Y, gameInfo.charPos.X].Equals("e")) {
            // On an empty "e" cell the hero gets the transparent sprite. isMovingOnEmpty then
            // makes the next step skip the sprite reset before its tween, so the hero stays hidden
            // until it lands on a non-empty cell.
            isMovingOnEmpty = true;
            characterImage.sprite = objSprites.sprAlpha;
        }
        // 그렇지 않을 때
        else {
            isMovingOnEmpty = false;
            //스프라이트 재설정
            if(!bCharMoveUp) {
                characterImage.sprite = (bHairBandPurchased) ? objSprites.sprHeroHB[charAnimationIdx] : objSprites.sprHero[charAnimationIdx];
            }
            else {
                characterImage.sprite = (bHairBandPurchased) ? objSprites.sprHeroBackHB[charAnimationIdx] : objSprites.sprHeroBack[charAnimationIdx];
            }
        }

        // 몬스터정지 몬스터이동 :
        // 몬스터가 막고 있는 위치가 캐릭터와 겹침
        bool bMonsterHitsHero = false;

        // 괴수A
        for(int i = 0; i < gameInfo.monsterAArrY.Count; i++) {
            // Each alive A monster on the hero's new cell triggers ProcessMonsterHitsHero. If
            // several share the cell, it is called once per monster.
            if((InfiniteModeGameInfo.MONSTERSTATUS)gameInfo.monsterAStatus[i] == InfiniteModeGameInfo.MONSTERSTATUS.Alive
            && gameInfo.monsterAArrY[i] == gameInfo.charPos.Y
            && gameInfo.monsterAArrX[i] == gameInfo.charPos.X
        ) {
                bMonsterHitsHero = true;
                ProcessMonsterHitsHero(dir, GameOverScript.CAUSEOFDEATH.MonsterA);
            }
        }

        // 괴수B
        for(int i = 0; i < gameInfo.monsterBArrY.Count; i++) {
            // A B monster counts only while isMonsterBMoving is false for it, in addition to being
            // alive and on the hero's cell.
            if((InfiniteModeGameInfo.MONSTERSTATUS)gameInfo.monsterBStatus[i] == InfiniteModeGameInfo.MONSTERSTATUS.Alive
            && gameInfo.monsterBArrY[i] == gameInfo.charPos.Y
            && gameInfo.monsterBArrX[i] == gameInfo.charPos.X
            && isMonsterBMoving[i] == false
            ) {
                // Any hit keeps the follow-up step from starting, which ends the slide chain at
                // this cell.
                bMonsterHitsHero = true;
                ProcessMonsterHitsHero(dir, GameOverScript.CAUSEOFDEATH.MonsterB);
            }
        }

        // 몬스터와 부딪히지 않았다면
        if(!bMonsterHitsHero) {
            // 다음 요청 실행 (move followups)
            StartCoroutine(MoveToNewPosition(originPosX, originPosY, targetPosX, targetPosY, dir, isInfiniteMove)); // request followups
        }

        // 원점 들어옴 (infinite move)
        if(isInfiniteMove && gameInfo.charPos.X == originPosX && gameInfo.charPos.Y == originPosY) {
            // Reaching the origin during an infinite move counts one lap. The follow-up step was
            // already started above, so the slide goes on. The first lap only shows the infinity
            // marker; the second lap costs a life.
            infiniteLoopCount++;
            characterInfiniteImage.sprite = objSprites.sprInfinite;

            // infinite move detected
            if(infiniteLoopCount == 2) {
                // 했던 짓 또하는 무한반복 바로 게임오버
                bJustRevivedBefore = false;

                // The life count is kept in SecuredPlayerPrefs and saved at once, defaulting to 0.
                // With 2 lives stored, 1 remains and ReGenAtStartPoint is invoked after 0.5 s;
                // with 1 stored, the count reaches 0 and the game-over path runs.
                int lifeCount = SecuredPlayerPrefs.GetInt("InfiniteLifeCount", 0);
                lifeCount--;
                SecuredPlayerPrefs.SetInt("InfiniteLifeCount", lifeCount);
                SecuredPlayerPrefs.Save();

                if(lifeCount > 0) {
                    Invoke("ReGenAtStartPoint", 0.5f);
                }
                else {
                    // Game-over path: the HUD is redrawn with the new count, the stored room name
                    // is overwritten and saved, and then the game-over animation plays with the
                    // infinite-move cause.
                    DrawLifeSwordGold();
                    // 다음 인피니티 모드 도전시 시작위치 강제
                    SecuredPlayerPrefs.SetString("InfiniteRoomName", "A1");
                    SecuredPlayerPrefs.Save();
                    DoGameOverAnimation(GameOverScript.CAUSEOFDEATH.InfiniteMove);
                }
            }
        }
    }

    /// <summary>
    /// Starts an upward slide. A fresh (non-continuous) press in the same direction as lastMove is
    /// refused with the wrong-move sound. The stop is the first cell, scanning up from the hero's
    /// own cell, that CanHeroMoveTo rejects; if there is none, the scan wraps around from the
    /// bottom. Example: hero at Y 5, Y 4 and 3 open, and a stone at Y 2, so the stop moves back to
    /// Y 3.
    /// </summary>
    private void MoveUp(bool isContinuousMove = false) {
        if(isMoving) {
            nextMove = DIRECTION.Up;
            return;
        }

        if(!isContinuousMove && lastMove == DIRECTION.Up) { efManager.PlayEffect(EF.Effect.WrongMove); return; }

        isMoving = true;

        bool bFindPoint = false;
        int targetPosY = -1;
        // 위로 이동하는 경우 head to top order
        for(int y = gameInfo.charPos.Y; y >= gameInfo.mapTopIdx; y--) {
            // The scan includes the hero's own cell. If that cell is rejected, the stop equals the
            // current cell and the same-cell test below applies.
            if(!CanHeroMoveTo(y, gameInfo.charPos.X)) {
                targetPosY = y;
                bFindPoint = true;
                break;
            }
        }
        // The second scan covers the cells the hero reaches after wrapping past the top edge, so
        // the stop it finds is the first one met after the wrap.
        if(!bFindPoint) {
            // 멈출 곳 찾기 못함, 이동할 수 있는 한 최대한 이동
            // point bottom to charaterY + 1
            for(int y = gameInfo.mapBottomIdx; y > gameInfo.charPos.Y; y--) {
                if(!CanHeroMoveTo(y, gameInfo.charPos.X)) {
                    targetPosY = y;
                    bFindPoint = true;
                    break;
                }
            }
        }

        // 돌일 경우
        if(bFindPoint && IsStoneOnPosYX(targetPosY, gameInfo.charPos.X)) {
            // The hero does not enter a stone; it stops one cell short on its own side. The test
            // wraps mapBottomIdx to mapTopIdx.
            targetPosY = (targetPosY == gameInfo.mapBottomIdx) ? gameInfo.mapTopIdx : targetPosY + 1;
        }

        // 공중(empty)일경우
        while(bFindPoint && gameInfo.mapInfo[targetPosY, gameInfo.charPos.X].Equals("e")){
            // Empty cells are skipped the same way, moving the stop back toward the hero until the
            // cell is not "e".
            targetPosY = (targetPosY == gameInfo.mapBottomIdx) ? gameInfo.mapTopIdx : targetPosY + 1;
        }

        // A stop on the hero's own cell means no movement. A player press is refused and clears
        // isMoving, while a continuous move carries on and MoveToNewPosition ends it at once with
        // the stop bump.
        if(bFindPoint && gameInfo.charPos.Y == targetPosY) {
            if(!isContinuousMove) {
                efManager.PlayEffect(EF.Effect.WrongMove);
                isMoving = false;
                return;
            }
        }

        // Monsters are moved before the hero's coroutine starts; MoveToNewPosition then waits for
        // the B monsters to settle.
        MoveMonsterUp();

        lastMove = DIRECTION.Up;
        bCharMoveUp = true;

        // If no stop was found, bFindPoint is false and targetPosY stays -1. The slide then runs
        // as an infinite move, which never compares against the target.
        StartCoroutine(MoveToNewPosition(gameInfo.charPos.X, gameInfo.charPos.Y, gameInfo.charPos.X, targetPosY, DIRECTION.Up, (!bFindPoint)));
    }

    /// <summary>
    /// Mirror of MoveUp along increasing Y. A stone moves the stop back up one cell, with mapTopIdx
    /// wrapping to mapBottomIdx, and bCharMoveUp is cleared so the front sprites are used. Example:
    /// hero at Y 1, Y 2 to 5 open, and a stone at Y 6, so the stop is Y 5.
    /// </summary>
    private void MoveDown(bool isContinuousMove = false) {
        if(isMoving) {
            nextMove = DIRECTION.Down;
            return;
        }

        if(!isContinuousMove && lastMove == DIRECTION.Down) { efManager.PlayEffect(EF.Effect.WrongMove); return; }

        isMoving = true;

        bool bFindPoint = false;
        int targetPosY = -1;
        // 아래로 이동하는 경우
        // point charterY + 1 to bottom
        for(int y = gameInfo.charPos.Y; y <= gameInfo.mapBottomIdx; y++) {
            if(!CanHeroMoveTo(y, gameInfo.charPos.X)) {
                targetPosY = y;
                bFindPoint = true;
                break;
            }
        }
        if(!bFindPoint) {
            // 멈출 곳 찾기 못함, 이동할 수 있는 한 최대한 이동

            // point top to charaterY - 1
            for(int y = gameInfo.mapTopIdx; y < gameInfo.charPos.Y; y++) {
                if(!CanHeroMoveTo(y, gameInfo.charPos.X)) {
                    targetPosY = y;
                    bFindPoint = true;
                    break;
                }
            }
        }

        // 돌일 경우
        if(bFindPoint && IsStoneOnPosYX(targetPosY, gameInfo.charPos.X)) {
            targetPosY = (targetPosY == gameInfo.mapTopIdx) ? gameInfo.mapBottomIdx : targetPosY - 1;
        }

        // 공중(empty)일경우
        while(bFindPoint && gameInfo.mapInfo[targetPosY, gameInfo.charPos.X].Equals("e")){
            targetPosY = (targetPosY == gameInfo.mapTopIdx) ? gameInfo.mapBottomIdx : targetPosY - 1;
        }

        if(bFindPoint && gameInfo.charPos.Y == targetPosY) {
            if(!isContinuousMove) {
                efManager.PlayEffect(EF.Effect.WrongMove);
                isMoving = false;
                return;
            }
        }

        MoveMonsterDown();

        lastMove = DIRECTION.Down;
        bCharMoveUp = false;

        StartCoroutine(MoveToNewPosition(gameInfo.charPos.X, gameInfo.charPos.Y, gameInfo.charPos.X, targetPosY, DIRECTION.Down, (!bFindPoint)));
    }

    /// <summary>
    /// The same search along the hero's row toward mapLeftIdx, wrapping in from mapRightIdx. A
    /// stone moves the stop one cell right. Example: hero at X 4, X 3 to 1 open, and a stone at X
    /// 0, so the stop is X 1.
    /// </summary>
    private void MoveLeft(bool isContinuousMove = false) {
        if(isMoving) {
            nextMove = DIRECTION.Left;
            return;
        }

        if(!isContinuousMove && lastMove == DIRECTION.Left) { efManager.PlayEffect(EF.Effect.WrongMove); return; }

        isMoving = true;

        bool bFindPoint = false;
        int targetPosX = -1;
        // 좌로 이동하는 경우 head to top order
        for(int x = gameInfo.charPos.X; x >= gameInfo.mapLeftIdx; x--) {
            if(!CanHeroMoveTo(gameInfo.charPos.Y, x)) {
                targetPosX = x;
                bFindPoint = true;
                break;
            }
        }
        if(!bFindPoint) {
            // 멈출 곳 찾기 못함, 이동할 수 있는 한 최대한 이동
            // point right to charaterX + 1
            for(int x = gameInfo.mapRightIdx; x > gameInfo.charPos.X; x--) {
                if(!CanHeroMoveTo(gameInfo.charPos.Y, x)) {
                    targetPosX = x;
                    bFindPoint = true;
                    break;
                }
            }
        }

        // 돌일 경우
        if(bFindPoint && IsStoneOnPosYX(gameInfo.charPos.Y, targetPosX)) {
            targetPosX = (targetPosX == gameInfo.mapRightIdx) ? gameInfo.mapLeftIdx : targetPosX + 1;
        }

        // 공중(empty)일경우
        while(bFindPoint && gameInfo.mapInfo[gameInfo.charPos.Y, targetPosX].Equals("e")){
            targetPosX = (targetPosX == gameInfo.mapRightIdx) ? gameInfo.mapLeftIdx : targetPosX + 1;
        }

        if(bFindPoint && gameInfo.charPos.X == targetPosX) {
            if(!isContinuousMove) {
                efManager.PlayEffect(EF.Effect.WrongMove);
                isMoving = false;
                return;
            }
        }

        MoveMonsterLeft();

        lastMove = DIRECTION.Left;
        bCharMoveUp = false;

        StartCoroutine(MoveToNewPosition(gameInfo.charPos.X, gameInfo.charPos.Y, targetPosX, gameInfo.charPos.Y, DIRECTION.Left, (!bFindPoint)));
    }

    /// <summary>
    /// Mirror of MoveLeft toward mapRightIdx. A stone moves the stop one cell left, with mapLeftIdx
    /// wrapping to mapRightIdx. Turning to face right happens on each step inside
    /// MoveToNewPosition.
    /// </summary>
    private void MoveRight(bool isContinuousMove = false) {
        if(isMoving) {
            nextMove = DIRECTION.Right;
            return;
        }

        if(!isContinuousMove && lastMove == DIRECTION.Right) { efManager.PlayEffect(EF.Effect.WrongMove); return; }

        isMoving = true;

        bool bFindPoint = false;
        int targetPosX = -1;
        // 우로 이동하는 경우
        // point charterX + 1 to right
        for(int x = gameInfo.charPos.X; x <= gameInfo.mapRightIdx; x++) {
            if(!CanHeroMoveTo(gameInfo.charPos.Y, x)) {
                targetPosX = x;
                bFindPoint = true;
                break;
            }
        }
        if(!bFindPoint) {
            // 멈출 곳 찾기 못함, 이동할 수 있는 한 최대한 이동

            // point left to charaterX - 1
            for(int x = gameInfo.mapLeftIdx; x < gameInfo.charPos.X; x++) {
                if(!CanHeroMoveTo(gameInfo.charPos.Y, x)) {
                    targetPosX = x;
                    bFindPoint = true;
                    break;
                }
            }
        }

        // 돌일 경우
        if(bFindPoint && IsStoneOnPosYX(gameInfo.charPos.Y, targetPosX)) {
            targetPosX = (targetPosX == gameInfo.mapLeftIdx) ? gameInfo.mapRightIdx : targetPosX - 1;
        }

        // 공중(empty)일경우
        while(bFindPoint && gameInfo.mapInfo[gameInfo.charPos.Y, targetPosX].Equals("e")){
            targetPosX = (targetPosX == gameInfo.mapLeftIdx) ? gameInfo.mapRightIdx : targetPosX - 1;
        }

        if(bFindPoint && gameInfo.charPos.X == targetPosX) {
            if(!isContinuousMove) {
                efManager.PlayEffect(EF.Effect.WrongMove);
                isMoving = false;
                return;
            }
        }

        MoveMonsterRight();

        lastMove = DIRECTION.Right;
        bCharMoveUp = false;

        StartCoroutine(MoveToNewPosition(gameInfo.charPos.X, gameInfo.charPos.Y, targetPosX, gameInfo.charPos.Y, DIRECTION.Right, (!bFindPoint)));
    }

    /// <summary>
    /// The panel is looked up by name on every call. The title text goes into ModeText, a child
    /// found through the parent of the first quest list entry.
    /// </summary>
    private void ShowLowerInfoPanel() {
        GameObject.Find("LowerInfoPanel").GetComponent<CanvasGroup>().alpha = 1.0f;
        questListPanel[0].transform.parent.FindChild("ModeText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_TITLE");
    }

    /// <summary>
    /// Only alpha changes, so the panel stays active and its raycast setting is left as it was.
    /// </summary>
    private void HideLowerInfoPanel() {
        GameObject.Find("LowerInfoPanel").GetComponent<CanvasGroup>().alpha = 0.0f;
    }

    private void ShowUpperMenuPanel() {
        GameObject.Find("UpperMenuPanel").GetComponent<CanvasGroup>().alpha = 1.0f;
    }

    private void HideUpperMenuPanel() {
        GameObject.Find("UpperMenuPanel").GetComponent<CanvasGroup>().alpha = 0.0f;
    }

    /// <summary>
    /// Gesture detection is stopped while the shop is open and resumed in HideGoblinShopPanel, so
    /// the two calls must be paired. The panel moves on screen and fades in over 1.5 s, and all
    /// three choice buttons become visible and clickable with flickering arrows.
    /// </summary>
    private void ShowGoblinShopPanel() {
        SetStopDetectGesture(true);

        goblinShopPanel.gameObject.SetActive(true);
        goblinShopPanel.transform.localPosition = Vector3.zero;
        // panel
        goblinShopPanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(1.5f);

        // left
        goblinShopPanel.transform.FindChild("LeftButton").GetComponent<CanvasGroup>().alpha = 1.0f;
        goblinShopPanel.transform.FindChild("LeftButton").GetComponent<CanvasGroup>().blocksRaycasts = true;

        // right
        goblinShopPanel.transform.FindChild("RightButton").GetComponent<CanvasGroup>().alpha = 1.0f;
        goblinShopPanel.transform.FindChild("RightButton").GetComponent<CanvasGroup>().blocksRaycasts = true;

        // nope
        goblinShopPanel.transform.FindChild("NopeButton").GetComponent<CanvasGroup>().alpha = 1.0f;
        goblinShopPanel.transform.FindChild("NopeButton").GetComponent<CanvasGroup>().blocksRaycasts = true;

        goblinShopPanel.transform.FindChild("LeftButton").FindChild("ArrowImage").GetComponent<Flicker>().RunFlickerScript();
        goblinShopPanel.transform.FindChild("RightButton").FindChild("ArrowImage").GetComponent<Flicker>().RunFlickerScript();
        goblinShopPanel.transform.FindChild("NopeButton").FindChild("ArrowImage").GetComponent<Flicker>().RunFlickerScript();
    }

    private void HideGoblinShopPanel() {
        // Moves the panel 1280 units up off screen, then hides the follow-up choice buttons and
        // makes them unclickable. The arrows stop flickering before the object is deactivated.
        goblinShopPanel.transform.localPosition = new Vector3(0.0f, 1280.0f);
        afterChooseButtonCG.alpha = 0.0f;
        afterChooseButtonCG.blocksRaycasts = false;
        afterChooseButtonMapPieceCG.alpha = 0.0f;
        afterChooseButtonMapPieceCG.blocksRaycasts = false;

        goblinShopPanel.transform.FindChild("LeftButton").FindChild("ArrowImage").GetComponent<Flicker>().StopFlickerScript();
        goblinShopPanel.transform.FindChild("RightButton").FindChild("ArrowImage").GetComponent<Flicker>().StopFlickerScript();
        goblinShopPanel.transform.FindChild("NopeButton").FindChild("ArrowImage").GetComponent<Flicker>().StopFlickerScript();

        goblinShopPanel.gameObject.SetActive(false);

        SetStopDetectGesture(false);
    }

    /// <summary>
    /// Resets every treasure visual to its hidden first frame. The close button stays invisible and
    /// unclickable until step 4 of the animation. Setting isMoving makes move calls only queue in
    /// nextMove while the panel is up. bSuccess selects the trophy sound and the success image.
    /// </summary>
    private void ShowTreasureAnimationPanel(bool bSuccess = false, string closeButtonText = "") {
        treasureAnimationPanel.gameObject.SetActive(true);

        treasureBoxImage.sprite = dungeonSprites.sprTreasureBoxAnimation1;
        treasureEffectImage1.GetComponent<CanvasGroup>().alpha = 0.0f;
        treasureEffectImage2.GetComponent<CanvasGroup>().alpha = 0.0f;
        gotTreasureImage.GetComponent<CanvasGroup>().alpha = 0.0f;
        successImage.GetComponent<CanvasGroup>().alpha = 0.0f;
        // close button
        treasurePanelCloseButton.GetComponent<CanvasGroup>().alpha = 0.0f;
        treasurePanelCloseButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
        treasurePanelCloseButton.transform.FindChild("Text").GetComponent<Text>().text = closeButtonText;
        treasurePanelCloseButton.transform.FindChild("ArrowImage").GetComponent<Flicker>().RunFlickerScript();

        treasureAnimationPanel.transform.localPosition = Vector3.zero;
        treasureAnimationPanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(1.5f);

        bGotTreasureSuccess = bSuccess;
        isMoving = true;
        treasureGetAnimationStep = 1;
        treasureBoxVibrateCount = 0;
        timePassedForTreasureGet = 0.0f;
        bDoTreasureGetAnimation = true;
        StartCoroutine(TreasureGetAnimationCR());
    }

    /// <summary>
    /// Uses the same 0.02 s gate as the stop bump, and the timer resets only on a step change. The
    /// steps are: shake for 2.2 s and open the box, wait 0.2 s and show the glows, wait 0.2 s and
    /// show the prize with a sound, wait 1.0 s and reveal the close button. Step 5 has no branch,
    /// so only the spin runs until the close button clears bDoTreasureGetAnimation.
    /// </summary>
    private IEnumerator TreasureGetAnimationCR() {
        while(bDoTreasureGetAnimation) {
            yield return new WaitForSeconds(0.0f);

            timePassedForTreasureGet += Time.deltaTime;

            if(timePassedForTreasureGet >= 0.02f) {
                if(treasureGetAnimationStep == 1) {
                    // treasure box vibrating
                    treasureBoxVibrateCount ++;
                    // Alternates between x -2.5 and 2.5 on each tick, shaking the box around its
                    // rest x of 0.
                    if(treasureBoxVibrateCount % 2 == 0) {
                        treasureBoxImage.transform.localPosition = new Vector3(-2.5f, 10.0f);
                    }
                    else {
                        treasureBoxImage.transform.localPosition = new Vector3(2.5f, 10.0f);
                    }

                    if(timePassedForTreasureGet >= 2.2f) {
                        treasureGetAnimationStep++;
                        timePassedForTreasureGet = 0.0f;

                        // finish vibrate
                        treasureBoxImage.transform.localPosition = new Vector3(-0.0f, 10.0f);
                        treasureBoxImage.sprite = dungeonSprites.sprTreasureBoxAnimation2;
                    }
                }
                else if(treasureGetAnimationStep == 2) {
                    if(timePassedForTreasureGet >= 0.2f) {
                        treasureGetAnimationStep++;
                        timePassedForTreasureGet = 0.0f;

                        // treasure effect rotating start
                        treasureEffectImage1.GetComponent<CanvasGroup>().alpha = 1.0f;
                        treasureEffectImage2.GetComponent<CanvasGroup>().alpha = 1.0f;

                        treasureEffectImage1.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(1.5f);
                        treasureEffectImage2.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(1.5f);
                    }
                }
                else if(treasureGetAnimationStep == 3) {
                    if(timePassedForTreasureGet >= 0.2f) {
                        treasureGetAnimationStep++;
                        timePassedForTreasureGet = 0.0f;

                        gotTreasureImage.GetComponent<CanvasGroup>().alpha = 1.0f;

                        if(bGotTreasureSuccess) efManager.PlayEffect(EF.Effect.GetTrophy);
                        else efManager.PlayEffect(EF.Effect.GetItem);
                    }
                }
                else if(treasureGetAnimationStep == 4) {
                    if(timePassedForTreasureGet >= 1.0f) {
                        treasureGetAnimationStep++;
                        timePassedForTreasureGet = 0.0f;

                        if(bGotTreasureSuccess) {
                            successImage.GetComponent<CanvasGroup>().alpha = 1.0f;
                            successImage.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(1.5f);
                        }

                        treasurePanelCloseButton.GetComponent<CanvasGroup>().alpha = 1.0f;
                        treasurePanelCloseButton.GetComponent<CanvasGroup>().blocksRaycasts = true;
                        treasurePanelCloseButton.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(1.5f);
                    }
                }

                // From step 3 on, the two glow images spin in opposite directions, 5 degrees per
                // tick each.
                if(treasureGetAnimationStep >= 3) {
                    float newImage1z = treasureEffectImage1.transform.localEulerAngles.z;
                    float newImage2z = treasureEffectImage2.transform.localEulerAngles.z;

                    treasureEffectImage1.transform.localEulerAngles = new Vector3(0.0f, 0.0f, newImage1z + 5.0f);
                    treasureEffectImage2.transform.localEulerAngles = new Vector3(0.0f, 0.0f, newImage2z - 5.0f);
                }
            }
        }
    }

    private void HideTreasureAnimationPanel() {
        treasureAnimationPanel.transform.localPosition = new Vector3(1280.0f, 1280.0f);
        treasurePanelCloseButton.transform.FindChild("ArrowImage").GetComponent<Flicker>().StopFlickerScript();
        treasureAnimationPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stops the animation loop before hiding the panel. On success, the level-complete condition
    /// chooses between going to the main scene after an interstitial and opening a dialog; isMoving
    /// stays set on that path here. On failure, input is released: isMoving and nextMove are
    /// cleared, the HUD and scroll count are refreshed, the B monsters get an undirected move, and
    /// gestures resume.
    /// </summary>
    public void OnTreasurePanelCloseButtonClicked() {
        efManager.PlayEffect(EF.Effect.Close);

        bDoTreasureGetAnimation = false;
        HideTreasureAnimationPanel();

        if(bGotTreasureSuccess) {
            if(gameInfo.levelCompleteCondition == InfiniteModeGameInfo.LEVELCOMPLETE.TrophyEnding) {
                ResetVariablesWhenGameOver();
                SecuredPlayerPrefs.SetString("StartMainSceneWith", "DUNGEON");
                SecuredPlayerPrefs.Save();
                ShowInterstitialWhenConditionSatisfiedAndDoActionAfterShowingOrNow(ActionAfterShowingInterstitial.GoToMainScene);
            }
            else if(gameInfo.levelCompleteCondition == InfiniteModeGameInfo.LEVELCOMPLETE.NonTrophyEnding) {
                StartCoroutine(CallDialog());
            }
        }
        else {
            isMoving = false;
            nextMove = DIRECTION.Undefined;
            DrawLifeSwordGold();
            goScrollSwordBox.transform.FindChild("ScrollCountValue").GetComponent<Text>().text = SecuredPlayerPrefs.GetInt("ScrollCount", 0).ToString();
            MoveMonsterB(DIRECTION.Undefined);

            SetStopDetectGesture(false);
        }
    }
}
