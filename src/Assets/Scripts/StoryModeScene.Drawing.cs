/*
 * Turns the story-mode map's tile codes into sprites on a grid of UI images, with tutorial swipe
 * arrows and moving monsters drawn on top. DrawSpriteAtPosition reads one cell's code string and
 * the shared gameInfo state (phase, quest item positions and status, chapter and level). From
 * these it sets that cell's ground and object sprites, and on the last item it fills the shared
 * sprQuestItem array. DrawMonsters places each living monster found at the same cell and reads
 * objImages for the cell below, so a stone there must already be drawn for the knee mask to show.
 * DrawTutorialArrowOnMap paints arrows only over transparent cells, and ClearTutorialArrowOnMap
 * finds them again purely by sprite reference, so clearing before drawing a new direction keeps
 * old arrows from blocking new ones.
 */
using UnityEngine;
using UnityEngine.UI;


public partial class StoryModeScene : MonoBehaviour 
{
    //////////////////////////////////////////////////
    //              Draw Map In Game                //
    //////////////////////////////////////////////////
    private void DrawSpriteAtPosition(string checkPos, int i, int j, bool bDoFadeInAnimation = true)
    {
        // phase 끝의 B는 모두 돌이미지를 보여줌
        // P를 만나면 퀘스트 아이템을 보여주고, 획득완료면 빈 공간으로 표시됨
        // e는 빈 공간 보여줌
        // 수치는 P1, P2 같이  P 뒤에 숫자가 붙는 타일만 렉트노출
        string strChapterPhaseNum = gameInfo.phase.ToString();
        // Phase 1 treats every "B" code as a stone and fades in "e" cells. Later phases show only
        // stones tagged with the current phase digit and hide codes tagged with a higher one.
        if (gameInfo.phase == 1)
        {
            // Every cell gets the ground sprite whatever its code. The object layer is reset to
            // transparent first, so in phase 1 a code matching no branch, or a collected quest
            // item, ends up invisible.
            mapTileImages[i, j].sprite = sprGroundOff;      // bottom idx 돌은 따로 배치함
            objImages[i, j].sprite = objSprites.sprAlpha;
            // Only the quest code for the current phase counts; for phase 1 that is "P1".
            if (checkPos.Equals("P" + strChapterPhaseNum))
            {
                // Linear search of the parallel quest lists, with Y as row i and X as column j. It
                // stops at the first match, and idx stays -1 if no item sits on this cell, leaving
                // the cell transparent.
                int idx = -1;
                for (int t = 0; t < gameInfo.questItemArrY.Count; t++)
                {
                    if (gameInfo.questItemArrY[t] == i && gameInfo.questItemArrX[t] == j)
                    {
                        idx = t;
                        break;
                    }
                }
                if (idx != -1 && gameInfo.questItemCollectedStatus[idx] == StoryModeGameInfo.QUESTITEMSTATUS.NOTCOLLECTED)
                {
                    if( bDoFadeInAnimation )
                        objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();
                    
                    // 챕터 레벨 마다 큰 사이즈 보상 아이템이 마지막에 있어야 함
                    if (gameInfo.phaseCount.Count == gameInfo.phase && (int)gameInfo.phaseCount["P" + gameInfo.phase] == 1)
                    {
                        // This branch runs when phaseCount holds one entry per phase up to the
                        // current one and the current phase's entry is 1. For example, with keys
                        // P1..P3, phase 3 and a count of 1 for "P3", it draws the final large
                        // reward. Only two named frames exist, so slots 2 and 3 repeat frames 0
                        // and 1.
                        sprQuestItem[0] = charSprites.GetNPCSpriteByNPCName(GetLastQuestItemSpriteName(gameInfo.chapter, gameInfo.level), 0);
                        sprQuestItem[1] = charSprites.GetNPCSpriteByNPCName(GetLastQuestItemSpriteName(gameInfo.chapter, gameInfo.level), 1);
                        sprQuestItem[2] = sprQuestItem[0];
                        sprQuestItem[3] = sprQuestItem[1];
                        // If the name lookup returned the transparent NPC sprite, the reward falls
                        // back to the phase's four ordinary quest-item sprites. The question mark
                        // is then parked at (-800, 600), the spot every branch uses when it should
                        // not appear next to the item.
                        if (sprQuestItem[0] == charSprites.sprAlpha)
                        {
                            sprQuestItem[0] = storySprites.GetQuestItemSprite(gameInfo.phase, 0);
                            sprQuestItem[1] = storySprites.GetQuestItemSprite(gameInfo.phase, 1);
                            sprQuestItem[2] = storySprites.GetQuestItemSprite(gameInfo.phase, 2);
                            sprQuestItem[3] = storySprites.GetQuestItemSprite(gameInfo.phase, 3);
                            imgQuestQuestionMark.transform.localPosition = new Vector3(-800, 600, 0);
                        }
                        else
                        {
                            // Otherwise the question mark sits 15 units right and 25 units up from
                            // the item's local position, so it follows whichever cell holds the
                            // reward.
                            imgQuestQuestionMark.transform.localPosition = new Vector3(objImages[i, j].transform.localPosition.x + 15, objImages[i, j].transform.localPosition.y + 25, 0);
                        }
                        // The cell always starts on frame 0 of the four-slot array.
                        objImages[i, j].sprite = sprQuestItem[0]; 
                        
                        // Both branches write the angle, so a rotation left on this image by an
                        // earlier draw is always overwritten.
                        if(gameInfo.chapter == 1 && gameInfo.level == 1)
                        {
                            // no updown effect in the first tutorial map
                            objImages[i, j].transform.localEulerAngles =  new Vector3( 0, 180, 0);
                        }
                        else
                        {
                            // updown effect show
                            objImages[i, j].transform.localEulerAngles =  new Vector3( 0, 0, 0);
                        }
                        

                    }
                    else
                    {
                        // Ordinary items reuse whatever sprQuestItem[0] currently holds, since
                        // this method only refills the array in the final-reward branch above.
                        imgQuestQuestionMark.transform.localPosition = new Vector3(-800, 600, 0);
                        objImages[i, j].sprite = sprQuestItem[0];
                    }
                }
            }
            else if (checkPos.Equals("B"))
            {
                // In phase 1, stones and empty cells both fade in when requested.
                if( bDoFadeInAnimation )
                    objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();
                objImages[i, j].sprite = sprStone;
            }
            else if (checkPos.Equals("e"))
            {
                if( bDoFadeInAnimation )
                    objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();

                objImages[i, j].sprite = objSprites.sprEmpty;
            }
            else if (checkPos.Equals(".") || 
                checkPos.Substring(0, 1).Equals("M") ||      // map 안의 몬스터가 지나간 빈 영역
                checkPos.Substring(0, 1).Equals("V")        // monster virtual point for visit count
                )
            {
                // Plain cells and cells whose code starts with M or V show nothing on the object
                // layer.
                objImages[i, j].sprite = objSprites.sprAlpha;
            }
            else if (checkPos.Equals("S")) {      // 타일 생성시에 스타트 위치를 T로 배치
                // The start cell is also left transparent here.
                objImages[i, j].sprite = objSprites.sprAlpha;
            }
        }
        else
        {
            // Unlike the phase-1 branch, the object image is not reset. A code matching no branch
            // below, such as "B1" while in phase 2, keeps whatever sprite the cell already had.
            mapTileImages[i, j].sprite = sprGroundOff;      // bottom idx 돌은 따로 배치함
            // Any P code is handled here. With phase 2, "P2" goes on to the item lookup, while
            // "P1" or "P3" falls to the transparent tile below.
            if (checkPos.Substring(0, 1).Equals("P"))      // 현재 phase 보다 작은 수치를 만나면 behind 되서 배치되어서 빈타일을 놓음
            {
                if (checkPos.Equals("P" + strChapterPhaseNum))
                {
                    // Same row/column search as in phase 1. No match or a collected item leaves
                    // the object sprite unchanged.
                    int idx = -1;
                    for (int t = 0; t < gameInfo.questItemArrY.Count; t++)
                    {
                        if (gameInfo.questItemArrY[t] == i && gameInfo.questItemArrX[t] == j)
                        {
                            idx = t;
                            break;
                        }
                    }
                    if (idx != -1 && gameInfo.questItemCollectedStatus[idx] == StoryModeGameInfo.QUESTITEMSTATUS.NOTCOLLECTED)
                    {
                        if( bDoFadeInAnimation )
                            objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();
                        
                        // 챕터 레벨 마다 큰 사이즈 보상 아이템이 마지막에 있어야 함
                        if (gameInfo.phaseCount.Count == gameInfo.phase && (int)gameInfo.phaseCount["P" + gameInfo.phase] == 1)
                        {
                            // 타겟 아이템 4종
                            sprQuestItem[0] = charSprites.GetNPCSpriteByNPCName(GetLastQuestItemSpriteName(gameInfo.chapter, gameInfo.level), 0);
                            // Second frame of the named reward. The two frames are copied into
                            // slots 2 and 3 so all four slots hold one of them.
                            sprQuestItem[1] = charSprites.GetNPCSpriteByNPCName(GetLastQuestItemSpriteName(gameInfo.chapter, gameInfo.level), 1);
                            sprQuestItem[2] = sprQuestItem[0];
                            sprQuestItem[3] = sprQuestItem[1];
                            // The transparent sprite signals the name lookup found nothing, so the
                            // phase's quest-item sprites are used and the question mark is parked
                            // off the item.
                            if (sprQuestItem[0] == charSprites.sprAlpha)
                            {
                                sprQuestItem[0] = storySprites.GetQuestItemSprite(gameInfo.phase, 0);
                                sprQuestItem[1] = storySprites.GetQuestItemSprite(gameInfo.phase, 1);
                                sprQuestItem[2] = storySprites.GetQuestItemSprite(gameInfo.phase, 2);
                                sprQuestItem[3] = storySprites.GetQuestItemSprite(gameInfo.phase, 3);
                                imgQuestQuestionMark.transform.localPosition = new Vector3(-800, 600, 0);
                            }
                            else
                            {
                                imgQuestQuestionMark.transform.localPosition = new Vector3(objImages[i, j].transform.localPosition.x + 15, objImages[i, j].transform.localPosition.y + 25, 0);
                            }
                            objImages[i, j].sprite = sprQuestItem[0];

                            // 마지막 보상 물음표 퀘스트 표시
                            if (objImages[i, j].sprite.name.Substring(0, 1).Equals("p"))
                            {
                                // A sprite whose name starts with lowercase "p" fades in here even
                                // when bDoFadeInAnimation is false. If it was already true, the
                                // fade runs a second time.
                                objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();                      
                            }
                            
                        }
                        else
                        {
                            // Non-final item, drawn from the current contents of sprQuestItem[0],
                            // with the question mark parked away.
                            imgQuestQuestionMark.transform.localPosition = new Vector3(-800, 600, 0);
                            objImages[i, j].sprite = sprQuestItem[0];
                        }
                    }
                }
                else        // image가 오픈된 않고 behind 되어있는 곳에 blank 타일을 배치
                {
                    // A P code for a different phase is drawn transparent.
                    objImages[i, j].sprite = objSprites.sprAlpha;
                }
            }
            else if (checkPos.Equals("B" + strChapterPhaseNum))
            {
                if( bDoFadeInAnimation )
                    objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();
                // Only the current phase's stones are shown. For example, phase 2 draws "B2" as a
                // stone.
                objImages[i, j].sprite = sprStone;
            }
            else if (checkPos.Equals("e"))
            {
                // In later phases empty cells appear without a fade-in, even when one is
                // requested.
                objImages[i, j].sprite = objSprites.sprEmpty;
            }
            else if (checkPos.Equals(".") || 
                checkPos.Substring(0, 1).Equals("M") ||         // map 안의 몬스터가 지나간 빈 영역
                checkPos.Substring(0, 1).Equals("V")            // monster virtual point for visit count
                )
            {
                // Plain, M and V cells stay transparent, as in phase 1.
                objImages[i, j].sprite = objSprites.sprAlpha;
            }
            else if(checkPos.Length > 1)        // behind 되어서 오픈되지 않을 타일을 배치
            {
                // Only the second character is parsed as the phase digit. "B3" in phase 2 gives 3
                // > 2, so the cell goes transparent. "B1" gives 1 ≤ 2, so the cell's current
                // sprite is left as it is.
                if (int.Parse(checkPos.Substring(1, 1)) > gameInfo.phase) 
                {
                    objImages[i, j].sprite = objSprites.sprAlpha;
                }
            }
            else if (checkPos.Equals("S")) {      // 타일 생성시에 스타트 위치를 T로 배치
                // A single "S" reaches this branch because the Length > 1 test above excludes it
                // first.
                objImages[i, j].sprite = objSprites.sprAlpha;
            }
        }
    }

    /// <summary>
    /// Scans the inclusive map bounds and turns any of the four arrow sprites back to transparent.
    /// Arrows are recognised by sprite reference only, so cells holding anything else are not
    /// touched.
    /// </summary>
    private void ClearTutorialArrowOnMap()
    {
        for (int i = gameInfo.mapTopIdx; i <= gameInfo.mapBottomIdx; i++)
        {
            for (int j = gameInfo.mapLeftIdx; j <= gameInfo.mapRightIdx; j++)
            {
                if ( objImages[i, j].sprite == storySprites.sprTileDown || 
                    objImages[i, j].sprite == storySprites.sprTileUp || 
                    objImages[i, j].sprite == storySprites.sprTileRight || 
                    objImages[i, j].sprite == storySprites.sprTileLeft
                ) 
                {
                    objImages[i, j].sprite = objSprites.sprAlpha;
                }
            }
        }
    }

    /// <summary>
    /// Sets the localized swipe hint text, then paints the matching arrow on every transparent cell
    /// of the character's column (Up/Down) or row (Left/Right), including cells on both sides of
    /// the character. Stones, items and existing arrows are left alone, and any other DIRECTION
    /// value changes nothing.
    /// </summary>
    private void DrawTutorialArrowOnMap(DIRECTION dir)
    {
        switch(dir) {
            case StoryModeScene.DIRECTION.Down:
                // The child named "TutorialText" is looked up under imgSwipe on every call.
                imgSwipe.transform.FindChild("TutorialText").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_SWIPE_DOWN");
                for (int i = gameInfo.mapTopIdx; i <= gameInfo.mapBottomIdx; i++)
                {
                    // charPos.X is the column index, because objImages is indexed [row, column].
                    if (objImages[i , gameInfo.charPos.X].sprite == objSprites.sprAlpha) 
                    {
                        objImages[i , gameInfo.charPos.X].sprite = storySprites.sprTileDown;
                    }
                }
                break;
            case DIRECTION.Up:
                imgSwipe.transform.FindChild("TutorialText").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_SWIPE_UP");

                for (int i = gameInfo.mapTopIdx; i <= gameInfo.mapBottomIdx; i++)
                {
                    // Same column walk as Down, top to bottom, with the up arrow.
                    if (objImages[i , gameInfo.charPos.X].sprite == objSprites.sprAlpha) 
                    {
                        objImages[i , gameInfo.charPos.X].sprite = storySprites.sprTileUp;
                    }
                }
                break;
            case DIRECTION.Right:
                imgSwipe.transform.FindChild("TutorialText").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_SWIPE_RIGHT");
                for (int i = gameInfo.mapLeftIdx; i <= gameInfo.mapRightIdx; i++)
                {
                    // charPos.Y picks the row, and the loop walks the columns from left to right.
                    if (objImages[gameInfo.charPos.Y, i].sprite == objSprites.sprAlpha) 
                    {
                        objImages[gameInfo.charPos.Y, i].sprite = storySprites.sprTileRight;
                    }
                }
                break;
            case DIRECTION.Left:
                imgSwipe.transform.FindChild("TutorialText").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_SWIPE_LEFT");
                for (int i = gameInfo.mapLeftIdx; i <= gameInfo.mapRightIdx; i++)
                {
                    // Same row walk as Right, with the left arrow.
                    if (objImages[gameInfo.charPos.Y, i].sprite == objSprites.sprAlpha) 
                    {
                        objImages[gameInfo.charPos.Y, i].sprite = storySprites.sprTileLeft;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Checks all three monster lists for monsters standing on cell (i, j). There is no break, so
    /// several monsters of one kind on the same cell are each drawn. Monsters A and B share
    /// monsterAnimationIdx for their frame, while C uses monsterCAnimationIdx.
    /// </summary>
    private void DrawMonsters(string checkPos, int i, int j, bool bDoFadeInAnimation = true) {
        for (int t = 0; t < gameInfo.monsterAArrY.Count; t++)
        {
            if (i == gameInfo.monsterAArrY[t] && j == gameInfo.monsterAArrX[t])
            {
                if (gameInfo.monsterAStatus[t] == StoryModeGameInfo.MONSTERSTATUS.Alive)        // 몬스터가 살아서 이동중인 상태
                {
                    monsterAImages[t].sprite = objSprites.sprMonsterA[monsterAnimationIdx];         // 애니메이션 처리
                    // The monster's position comes from its own stored row and column, which at
                    // this point equal i and j.
                    monsterAImages[t].transform.localPosition = GetPositionByGameMapIndex(gameInfo.monsterAArrY[t], gameInfo.monsterAArrX[t]);

                    monsterALowerMaskBGImage[t].sprite = sprGroundOff;

                    // The bounds check keeps row + 1 inside the map. For a monster at row 4,
                    // column 2 with mapBottomIdx 7, a stone at objImages[5, 2] turns on the white
                    // mask with the stone inside it, so the stone covers the monster's lower body.
                    // Otherwise both mask layers are transparent.
                    if (gameInfo.monsterAArrY[t] < gameInfo.mapBottomIdx && objImages[gameInfo.monsterAArrY[t] + 1, gameInfo.monsterAArrX[t]].sprite == sprStone) {
                        monsterALowerMaskImageParent[t].sprite = objSprites.sprWhiteMask;
                        monsterALowerMaskImage[t].sprite = sprStone;
                    }
                    else {
                        monsterALowerMaskImageParent[t].sprite = objSprites.sprAlpha;
                        monsterALowerMaskImage[t].sprite = objSprites.sprAlpha;
                    }
                    // The mask is placed on the cell below and then raised, so it overlaps the
                    // lower part of the monster's own cell.
                    monsterALowerMaskImageParent[t].transform.localPosition = GetPositionByGameMapIndex(gameInfo.monsterAArrY[t] + 1, gameInfo.monsterAArrX[t]);        // 몬스터 무릎 아래 가림막을 붙임
                    monsterALowerMaskImageParent[t].transform.localPosition += new Vector3(0, 26, 0);     // 35 - 9

                    if( bDoFadeInAnimation )
                    {
                        // Only the body and the inner mask image fade in. The mask parent and the
                        // ground background are set without a fade.
                        monsterAImages[t].GetComponent<FadeIn>().RunFadeInScript();                         // 애니메이션 timescale 강제 고정
                        monsterALowerMaskImage[t].GetComponent<FadeIn>().RunFadeInScript();                         // 애니메이션 timescale 강제 고정
                    }
                }
                else                    // 몬스터가 획득한 상태
                {
                    // A monster that is not Alive gets a transparent body sprite. Its mask images
                    // are not changed in this branch.
                    monsterAImages[t].sprite = objSprites.sprAlpha;
                }
            }

        }

        // Monster B follows the same steps as A, including the stone check on the row below.
        for (int t = 0; t < gameInfo.monsterBArrY.Count; t++)
        {
            if (i == gameInfo.monsterBArrY[t] && j == gameInfo.monsterBArrX[t])
            {
                if (gameInfo.monsterBStatus[t] == StoryModeGameInfo.MONSTERSTATUS.Alive)        // 몬스터가 살아서 이동중인 상태
                {
                    monsterBImages[t].sprite = objSprites.sprMonsterB[monsterAnimationIdx];         // 애니메이션 처리
                    monsterBImages[t].transform.localPosition = GetPositionByGameMapIndex(gameInfo.monsterBArrY[t], gameInfo.monsterBArrX[t]);

                    monsterBLowerMaskBGImage[t].sprite = sprGroundOff;

                    if (gameInfo.monsterBArrY[t] < gameInfo.mapBottomIdx && objImages[gameInfo.monsterBArrY[t] + 1, gameInfo.monsterBArrX[t]].sprite == sprStone) {
                        monsterBLowerMaskImageParent[t].sprite = objSprites.sprWhiteMask;
                        monsterBLowerMaskImage[t].sprite = sprStone;
                    }
                    else {
                        monsterBLowerMaskImageParent[t].sprite = objSprites.sprAlpha;
                        monsterBLowerMaskImage[t].sprite = objSprites.sprAlpha;
                    }
                    monsterBLowerMaskImageParent[t].transform.localPosition = GetPositionByGameMapIndex(gameInfo.monsterBArrY[t] + 1, gameInfo.monsterBArrX[t]);        // 몬스터 무릎 아래 가림막을 붙임
                    monsterBLowerMaskImageParent[t].transform.localPosition += new Vector3(0, 26, 0);     // 35 - 9

                    if( bDoFadeInAnimation )
                    {
                        monsterBImages[t].GetComponent<FadeIn>().RunFadeInScript();                         // 애니메이션 timescale 강제 고정
                        monsterBLowerMaskImage[t].GetComponent<FadeIn>().RunFadeInScript();                         // 애니메이션 timescale 강제 고정
                    }
                }
                else                    // 몬스터가 획득한 상태
                {
                    monsterBImages[t].sprite = objSprites.sprAlpha;
                }
            }

        }

        for (int t = 0; t < gameInfo.monsterCArrY.Count; t++)
        {
            if (i == gameInfo.monsterCArrY[t] && j == gameInfo.monsterCArrX[t])
            {
                if (gameInfo.monsterCStatus[t] == StoryModeGameInfo.MONSTERSTATUS.Alive)        // 몬스터가 살아서 이동중인 상태
                {
                    // Monster C takes its frame from its own animation index instead of the one
                    // shared by A and B.
                    monsterCImages[t].sprite = objSprites.sprMonsterC[monsterCAnimationIdx];         // 애니메이션 처리
                    monsterCImages[t].transform.localPosition = GetPositionByGameMapIndex(gameInfo.monsterCArrY[t], gameInfo.monsterCArrX[t]);

                    monsterCLowerMaskBGImage[t].sprite = sprGroundOff;

                    if (gameInfo.monsterCArrY[t] < gameInfo.mapBottomIdx && objImages[gameInfo.monsterCArrY[t] + 1, gameInfo.monsterCArrX[t]].sprite == sprStone) {
                        monsterCLowerMaskImageParent[t].sprite = objSprites.sprWhiteMask;
                        monsterCLowerMaskImage[t].sprite = sprStone;
                    }
                    else {
                        monsterCLowerMaskImageParent[t].sprite = objSprites.sprAlpha;
                        monsterCLowerMaskImage[t].sprite = objSprites.sprAlpha;
                    }
                    monsterCLowerMaskImageParent[t].transform.localPosition = GetPositionByGameMapIndex(gameInfo.monsterCArrY[t] + 1, gameInfo.monsterCArrX[t]);        // 몬스터 무릎 아래 가림막을 붙임
                    monsterCLowerMaskImageParent[t].transform.localPosition += new Vector3(0, 26, 0);     // 35 - 9

                    if( bDoFadeInAnimation )
                    {
                        monsterCImages[t].GetComponent<FadeIn>().RunFadeInScript();                         // 애니메이션 timescale 강제 고정
                        monsterCLowerMaskImage[t].GetComponent<FadeIn>().RunFadeInScript();                         // 애니메이션 timescale 강제 고정
                    }
                }
                else                    // 몬스터가 획득한 상태
                {
                    // As with A and B, only the body sprite is cleared for a monster that is not
                    // Alive.
                    monsterCImages[t].sprite = objSprites.sprAlpha;
                }
            }

        }
    }
}
