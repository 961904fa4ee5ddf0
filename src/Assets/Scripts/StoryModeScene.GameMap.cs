/*
 * Sets up the board for the current chapter, level and phase, then schedules the matching tutorial
 * hint. DrawGameMap first resets per-stage UI and flags, and loads the stored best move count. On
 * phase 1 it rebuilds every monster image object; on later phases it reuses them and turns earlier
 * phases' blocks to stone. It then picks the background and tutorial direction, draws tiles and
 * monsters and sets up the quest panels, and re-enables input. Help text goes through a coroutine
 * that shares isTutorialHelpTextShowing and tutorialHelpTextPlayTime, so a new hint that arrives
 * while one is shown lengthens the panel's display time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public partial class StoryModeScene : MonoBehaviour
{
    /// <summary>
    /// bRevival is only passed on to the unmask calls and to SetMonsterArr; the rest of the setup
    /// runs the same either way.
    /// </summary>
    void DrawGameMap(bool bRevival = false)
    {
        GameObject.Find("ChapterLevelValue").GetComponent<Text>().text = string.Empty;
        timePassedForCharRestAnimation = 0;
        // The key is built from zero-padded chapter and level numbers plus an "Easy" suffix on
        // easy difficulty, so chapter 3, level 7 on easy reads "BestMovesC03L07Easy". It falls
        // back to 0 when the key is absent.
        SetStageBestMoves(SecuredPlayerPrefs.GetInt("BestMoves" + "C" + gameInfo.chapter.ToString("D2") + "L" + gameInfo.level.ToString("D2") + (isDifficultyEasy ? "Easy" : string.Empty), 0));
        goHairBandPRPanel.SetActive(false);
        bDoFrameAnimation = false;
		ShowLowerInfoPanel ();
		ShowUpperMenuPanel ();

        infiniteLoopCount = 0;

        UpdateQuestInfoPanel();


        // The empty branch leaves the tutorial panel as it is for chapter 1 levels 1 and 2 and for
        // level 5 phase 1. Every other stage stops the tutorial animation, moves the panel to y =
        // 1280 and hides it.
        if (gameInfo.chapter == 1 && (gameInfo.level <= 2 || (gameInfo.level == 5 && gameInfo.phase == 1)))
        {

        }
        else
        {
            bDoTutorialAnimation = false;
            cgTutorialPanel.transform.localPosition = new Vector3(0f, 1280f, 0f);
            cgTutorialPanel.gameObject.SetActive(false);
        }

        // Unmasking of areas happens only in chapter 3 and in chapter 0 level 2; every other stage
        // skips it.
        if (gameInfo.chapter == 3)
        {
            gameInfo.UnMaskAreaForChapter3(bRevival);
        }
        else if (gameInfo.chapter == 0 && gameInfo.level == 2)
        {
            gameInfo.UnMaskAreaForBonusStage(bRevival);
        }

        // The monster counts that size the arrays and drive the loops below are read only after
        // these calls.
        gameInfo.SetMonsterArr(bRevival);
        gameInfo.SetQuestItemArr();

        // Only phase 1 destroys the old monster objects and re-creates the arrays. Later phases
        // keep the phase 1 objects, so their monster counts must not exceed the phase 1 sizes, or
        // the reset loops further down would index past the arrays.
        if (gameInfo.phase == 1)
        {
            bDoFrameAnimation = false;
			// Unity's Destroy takes effect at the end of the frame. Until then the old children
			// still sit under these parents, next to the new ones added below.
			Transform monsterParentTr = GameObject.Find("MonsterAs").transform;
			int childCount = monsterParentTr.childCount;
			for (int i = childCount - 1; i >= 0; i--) {
				Destroy(monsterParentTr.GetChild(i).gameObject);
			}

			monsterParentTr = GameObject.Find("MonsterBs").transform;
			childCount = monsterParentTr.childCount;
			for (int i = childCount - 1; i >= 0; i--) {
				Destroy(monsterParentTr.GetChild(i).gameObject);
			}

			monsterParentTr = GameObject.Find("MonsterCs").transform;
			childCount = monsterParentTr.childCount;
			for (int i = childCount - 1; i >= 0; i--) {
				Destroy(monsterParentTr.GetChild(i).gameObject);
			}				
			
			// These arrays run in parallel, indexed by monster number within each type. A count of
			// zero gives empty arrays, and the matching loops do nothing.
			monsterAImages = new Image[gameInfo.monsterACount];
			monsterALowerMaskImageParent = new Image[gameInfo.monsterACount];
			monsterALowerMaskImage = new Image[gameInfo.monsterACount];
			monsterALowerMaskBGImage = new Image[gameInfo.monsterACount];
			monsterBImages = new Image[gameInfo.monsterBCount];
			monsterBLowerMaskImageParent = new Image[gameInfo.monsterBCount];
			monsterBLowerMaskImage = new Image[gameInfo.monsterBCount];
			monsterBLowerMaskBGImage = new Image[gameInfo.monsterBCount];
			isMonsterBMoving = new bool[gameInfo.monsterBCount];
			monsterCImages = new Image[gameInfo.monsterCCount];
			monsterCLowerMaskImageParent = new Image[gameInfo.monsterCCount];
			monsterCLowerMaskImage = new Image[gameInfo.monsterCCount];
			monsterCLowerMaskBGImage = new Image[gameInfo.monsterCCount];
			monsterCInfiniteImage = new Image[gameInfo.monsterCCount];
			monsterCInfiniteLoopCount = new int[gameInfo.monsterCCount];
			isMonsterCMoving = new bool[gameInfo.monsterCCount];
			isMonsterCMovingOnEmpty = new bool[gameInfo.monsterCCount];
			bDoMonsterCStopAnimation = new bool[gameInfo.monsterCCount];
			timePassedForMonsterCStopAnimation = new float[gameInfo.monsterCCount];
			MonsterCStopAnimationStep = new int[gameInfo.monsterCCount];
			MonsterCStopOverMoveCount = new int[gameInfo.monsterCCount];

			// The template is switched on so that its copies start active. It is switched off
			// again after the branch, which happens on every phase.
			maskImageTemplate.SetActive (true);

			for (int i = 0; i < gameInfo.monsterACount; i++) {
				// Each image is created at the same coordinates with the transparent sprite.
				// Because SetParent is passed false, those coordinates become the local position
				// under the parent.
				monsterAImages [i] = Instantiate (imageTemplate.gameObject, new Vector3 (-732.5f, 352.5f, 0f), Quaternion.identity).GetComponent<Image> ();
				monsterAImages [i].name = "MonsterAImage" + i.ToString ("D2");
				monsterAImages [i].transform.SetParent (GameObject.Find ("MonsterAs").transform, false);
				monsterAImages [i].sprite = objSprites.sprAlpha;

				// The lower mask sits 45 units below the image (307.5 against 352.5). The template
				// must have children named "MaskImage" and "MaskBGImage", since both are looked up
				// by name.
				monsterALowerMaskImageParent [i] = Instantiate (maskImageTemplate, new Vector3 (-732.5f, 307.5f, 0f), Quaternion.identity).GetComponent<Image> ();
				monsterALowerMaskImageParent [i].name = "MonsterALowerMaskImage" + i.ToString ("D2");
				monsterALowerMaskImageParent [i].transform.SetParent (GameObject.Find ("MonsterAs").transform, false);
				monsterALowerMaskImage [i] = monsterALowerMaskImageParent [i].transform.FindChild ("MaskImage").GetComponent<Image> ();
				monsterALowerMaskBGImage [i] = monsterALowerMaskImageParent [i].transform.FindChild ("MaskBGImage").GetComponent<Image> ();

			}

			for (int i = 0; i < gameInfo.monsterBCount; i++) {
				monsterBImages [i] = Instantiate (imageTemplate.gameObject, new Vector3 (-732.5f, 352.5f, 0f), Quaternion.identity).GetComponent<Image> ();
				monsterBImages [i].name = "MonsterBImage" + i.ToString ("D2");
				monsterBImages [i].transform.SetParent (GameObject.Find ("MonsterBs").transform, false);
				monsterBImages [i].sprite = objSprites.sprAlpha;
				// Movement flags start false here and are cleared again after the branch for every
				// phase.
				isMonsterBMoving [i] = false;

				monsterBLowerMaskImageParent [i] = Instantiate (maskImageTemplate, new Vector3 (-732.5f, 307.5f, 0f), Quaternion.identity).GetComponent<Image> ();
				monsterBLowerMaskImageParent [i].name = "MonsterBLowerMaskImage" + i.ToString ("D2");
				monsterBLowerMaskImageParent [i].transform.SetParent (GameObject.Find ("MonsterBs").transform, false);
				monsterBLowerMaskImage [i] = monsterBLowerMaskImageParent [i].transform.FindChild ("MaskImage").GetComponent<Image> ();
				monsterBLowerMaskBGImage [i] = monsterBLowerMaskImageParent [i].transform.FindChild ("MaskBGImage").GetComponent<Image> ();

			}
			for (int i = 0; i < gameInfo.monsterCCount; i++) {
				// Type C monsters get one more image, parented to "CharacterInfinite". Its name is
				// not zero-padded, so index 3 becomes "MonsterCInfiniteImage3", while the others
				// become "MonsterCImage03".
				monsterCInfiniteImage [i] = Instantiate (imageTemplate.gameObject, new Vector3 (-732.5f, 352.5f, 0f), Quaternion.identity).GetComponent<Image> ();
				monsterCInfiniteImage [i].name = "MonsterCInfiniteImage" + i.ToString ();
				monsterCInfiniteImage [i].transform.SetParent (GameObject.Find ("CharacterInfinite").transform, false);
				monsterCInfiniteImage [i].sprite = objSprites.sprAlpha;
				monsterCInfiniteLoopCount [i] = 0;
				isMonsterCMoving [i] = false;
				isMonsterCMovingOnEmpty [i] = false;

				monsterCImages [i] = Instantiate (imageTemplate.gameObject, new Vector3 (-732.5f, 352.5f, 0f), Quaternion.identity).GetComponent<Image> ();
				monsterCImages [i].name = "MonsterCImage" + i.ToString ("D2");
				monsterCImages [i].transform.SetParent (GameObject.Find ("MonsterCs").transform, false);
				monsterCImages [i].sprite = objSprites.sprAlpha;

				monsterCLowerMaskImageParent [i] = Instantiate (maskImageTemplate, new Vector3 (-732.5f, 307.5f, 0f), Quaternion.identity).GetComponent<Image> ();
				monsterCLowerMaskImageParent [i].name = "MonsterCLowerMaskImage" + i.ToString ("D2");
				monsterCLowerMaskImageParent [i].transform.SetParent (GameObject.Find ("MonsterCs").transform, false);
				monsterCLowerMaskImage [i] = monsterCLowerMaskImageParent [i].transform.FindChild ("MaskImage").GetComponent<Image> ();
				monsterCLowerMaskBGImage [i] = monsterCLowerMaskImageParent [i].transform.FindChild ("MaskBGImage").GetComponent<Image> ();

				// Stop-animation state for each type C monster starts at zero, so a new stage
				// never resumes a half-played stop animation.
				bDoMonsterCStopAnimation [i] = false;
				timePassedForMonsterCStopAnimation [i] = 0;
				MonsterCStopAnimationStep [i] = 0;
				MonsterCStopOverMoveCount [i] = 0;
			}
		}

		maskImageTemplate.SetActive (false);
		// This is set only after the monster arrays for this phase are ready.
		gameInfo.IsMonsterArrFinished = true;
        characterInfiniteImage.sprite = objSprites.sprAlpha;
        // These flags are cleared on every phase, including phases that reuse the phase 1 arrays.
        for (int i = 0; i < gameInfo.monsterBCount; i++) {
		    isMonsterBMoving[i] = false;
		}
		for (int i = 0; i < gameInfo.monsterCCount; i++) {
		    monsterCInfiniteLoopCount[i] = 0;
		    isMonsterCMoving[i] = false;
            isMonsterCMovingOnEmpty[i] = false;
        }

		// Chapter 1 levels 1 and 2 each map a phase to a tutorial direction. In level 2, phases 2
		// and 3 also depend on where the character stands: phase 2 at X 7, Y 8 gives Left, and any
		// other position gives Up.
		if (gameInfo.chapter == 1 && gameInfo.level < 3) {
			if (gameInfo.chapter == 1 && gameInfo.level == 1 && gameInfo.phase == 1) {
                tutorialDir = DIRECTION.Down;
            } else if (gameInfo.chapter == 1 && gameInfo.level == 1 && gameInfo.phase == 2) {
                tutorialDir = DIRECTION.Left;
			} else if (gameInfo.chapter == 1 && gameInfo.level == 1 && gameInfo.phase == 3) {
                tutorialDir = DIRECTION.Up;
            } else if (gameInfo.chapter == 1 && gameInfo.level == 1 && gameInfo.phase == 4) {
                tutorialDir = DIRECTION.Right;
			} else if (gameInfo.chapter == 1 && gameInfo.level == 1 && gameInfo.phase == 5) {
                tutorialDir = DIRECTION.Up;
            } else if (gameInfo.chapter == 1 && gameInfo.level == 2 && gameInfo.phase == 1) {
                tutorialDir = DIRECTION.Down;
			} else if (gameInfo.chapter == 1 && gameInfo.level == 2 && gameInfo.phase == 2 && gameInfo.charPos.Y == 8 && gameInfo.charPos.X == 7) {
                tutorialDir = DIRECTION.Left;
			} else if (gameInfo.chapter == 1 && gameInfo.level == 2 && gameInfo.phase == 2) {
                tutorialDir = DIRECTION.Up;
			} else if (gameInfo.chapter == 1 && gameInfo.level == 2 && gameInfo.phase == 3 && gameInfo.charPos.Y == 6 && gameInfo.charPos.X == 4) {
                tutorialDir = DIRECTION.Right;
			} else if (gameInfo.chapter == 1 && gameInfo.level == 2 && gameInfo.phase == 3) {
                tutorialDir = DIRECTION.Up;
            }
            else
            {
                // This branch is reached only when no phase condition above matched; it shows the
                // common background.
                imgCanvasBGPanelBG.sprite = storySprites.sprBGStoryCommon;
                imgCanvasBGPanelBG.color = Color.white;
            }

			// Up and Right use the camera colour (0, 213, 238), and Down and Left use (238, 224,
			// 0), each with alpha 0. The background sprite then fades in at alpha 156/255 over 0.5
			// seconds, and the tutorial animation coroutine starts.
			if (tutorialDir != DIRECTION.Undefined) {
				switch (tutorialDir) 
				{
				case DIRECTION.Up:
					GameObject.Find("Main Camera").GetComponent<Camera>().backgroundColor = new Color(0.0f/255.0f,213f/255.0f,238f/255.0f,0.0f/255.0f);
					imgCanvasBGPanelBG.sprite = storySprites.sprBGUp;
					break;
				case DIRECTION.Down:
					GameObject.Find("Main Camera").GetComponent<Camera>().backgroundColor = new Color(238f/255.0f,224f/255.0f,0.0f/255.0f,0.0f/255.0f);
					imgCanvasBGPanelBG.sprite = storySprites.sprBGDown;
					break;
				case DIRECTION.Left:
					GameObject.Find("Main Camera").GetComponent<Camera>().backgroundColor = new Color(238f/255.0f,224f/255.0f,0.0f/255.0f,0.0f/255.0f);
					imgCanvasBGPanelBG.sprite = storySprites.sprBGLeft;
					break;
				case DIRECTION.Right:
					GameObject.Find("Main Camera").GetComponent<Camera>().backgroundColor = new Color(0.0f/255.0f,213f/255.0f,238f/255.0f,0.0f/255.0f);
					imgCanvasBGPanelBG.sprite = storySprites.sprBGRight;
					break;
				}
					
				imgCanvasBGPanelBG.color = new Color (1f, 1f, 1f, 156f / 255f);
				imgCanvasBGPanelBG.GetComponent<CanvasFadeIn> ().RunCanvasFadeInScript (0.5f);
				StartCoroutine (TutorialAnimationCR ());
			}
		}
		else if (gameInfo.chapter == 1 && gameInfo.level == 5) {
			HideTutorialHelpText ();
			if (gameInfo.phase == 1) {
				tutorialDir = DIRECTION.Right;
				GameObject.Find ("Main Camera").GetComponent<Camera> ().backgroundColor = new Color (0.0f / 255.0f, 213f / 255.0f, 238f / 255.0f, 0.0f / 255.0f);
				imgCanvasBGPanelBG.sprite = storySprites.sprBGRight;
				imgCanvasBGPanelBG.color = new Color (1f, 1f, 1f, 156f / 255f);
				imgCanvasBGPanelBG.GetComponent<CanvasFadeIn> ().RunCanvasFadeInScript (0.5f);
				StartCoroutine (TutorialAnimationCR ());
			}
		} else {
			HideTutorialHelpText ();
			imgCanvasBGPanelBG.sprite = storySprites.sprBGStoryCommon;
			imgCanvasBGPanelBG.color = Color.white;
		}			

		// The stone sprite is later compared by reference with tile sprites to find stone tiles,
		// so both values must come from this call.
		sprGroundOff = GetBlockAndStoneSprite(gameInfo.chapter,gameInfo.level,false);
		sprStone = GetBlockAndStoneSprite(gameInfo.chapter,gameInfo.level,true);
        sprQuestItem[0] = storySprites.GetQuestItemSprite(gameInfo.phase, 0);
        sprQuestItem[1] = storySprites.GetQuestItemSprite(gameInfo.phase, 1);
        sprQuestItem[2] = storySprites.GetQuestItemSprite(gameInfo.phase, 2);
        sprQuestItem[3] = storySprites.GetQuestItemSprite(gameInfo.phase, 3);

        // The last phase uses quest-complete sprite 7 instead of its own number. With three phase
        // entries and phase 3, GetQuestCompleteSprite(7) is used.
        if (gameInfo.phaseCount.Count == gameInfo.phase)
        {
            sprQuestComplete = storySprites.GetQuestCompleteSprite(7);
            questClearPopUpImage.sprite = sprQuestComplete;
        }
        else
        {
            sprQuestComplete = storySprites.GetQuestCompleteSprite(gameInfo.phase);
            questClearPopUpImage.sprite = sprQuestComplete;
        }

		// Phase 1 does a full redraw. It clears both recorded moves, draws all tiles in one pass
		// and then all monsters in a second pass, so every tile exists before any monster is
		// drawn.
		if (gameInfo.phase == 1) {
			nextMove = DIRECTION.Undefined;
			lastMove = DIRECTION.Undefined;
			
			InitGameMapDisplay ();

			for (int i = gameInfo.mapTopIdx; i <= gameInfo.mapBottomIdx; i++) {
				for (int j = gameInfo.mapLeftIdx; j <= gameInfo.mapRightIdx; j++) {
					string s = gameInfo.mapInfo [i, j];
					DrawSpriteAtPosition (s, i, j, true);

				}
			}

			for (int i = gameInfo.mapTopIdx; i <= gameInfo.mapBottomIdx; i++) {
				for (int j = gameInfo.mapLeftIdx; j <= gameInfo.mapRightIdx; j++) {
					string s = gameInfo.mapInfo [i, j];
					DrawMonsters (s, i, j, true);
				}
			}

			// The save point and the character both start at startPos.
			savePointImage.transform.localPosition = GetPositionByGameMapIndex (gameInfo.startPos.Y, gameInfo.startPos.X);
			characterImage.transform.localPosition = GetPositionByGameMapIndex (gameInfo.startPos.Y, gameInfo.startPos.X);
			characterImage.GetComponent<FadeIn> ().RunFadeInScript ();
			characterImage.sprite = objSprites.sprHero [0];

			characterLowerMaskBGImage.sprite = sprGroundOff;
			// The bounds check stops the lookup below the bottom row. If the tile under the
			// character is stone, the mask shows a stone edge under the character; otherwise both
			// mask sprites are transparent.
			if (gameInfo.charPos.Y < gameInfo.mapBottomIdx && objImages [gameInfo.charPos.Y + 1, gameInfo.charPos.X].sprite == sprStone) {
				characterLowerMaskImageParent.sprite = objSprites.sprWhiteMask;
				characterLowerMaskImage.sprite = sprStone;
			} else {				
				characterLowerMaskImageParent.sprite = objSprites.sprAlpha;
				characterLowerMaskImage.sprite = objSprites.sprAlpha;
			}
			// The mask is placed on the row below the character and then raised by 26 units.
			characterLowerMaskImageParent.transform.localPosition = GetPositionByGameMapIndex (gameInfo.charPos.Y + 1, gameInfo.charPos.X);
			characterLowerMaskImageParent.transform.localPosition += new Vector3 (0f, 26f, 0f);
			characterLowerMaskImage.GetComponent<FadeIn> ().RunFadeInScript ();

			// In chapter 1 levels 1 and 2 the character is turned 180 degrees about Y, which
			// mirrors the sprite.
			if (gameInfo.chapter == 1 && (gameInfo.level == 1 || gameInfo.level == 2)) {
                characterImage.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
			} else {
                characterImage.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			}



			foreach (var k in gameInfo.phaseCount.Keys) {
				// The phase number is read from the second character of the key, so a key such as
				// "x3" gives index 2. Keys must have a single digit from 1 to 9 there; anything
				// else makes int.Parse throw.
				int phaseIdx = int.Parse (k.ToString ().Substring (1, 1)) - 1;
				int phaseItemCount = (int)gameInfo.phaseCount [k];
				questListPanel [phaseIdx].alpha = 1f;
				questListPanel [phaseIdx].GetComponent<Image>().sprite = objSprites.sprQuestBoxIncomplete;
				

				for (int i = 0; i < phaseItemCount; i++) {
					Image img = questListPanel [phaseIdx].transform.FindChild ("QuestPanelItem" + (i + 1)).GetComponent<Image> ();
					// On the last phase, the final item slot shows a question mark when a
					// last-item sprite name is returned for this chapter and level. Every other
					// slot shows that phase's first quest item sprite.
					if(phaseIdx + 1 == gameInfo.phaseCount.Count && i == phaseItemCount-1 && !GetLastQuestItemSpriteName(gameInfo.chapter,gameInfo.level).Equals(string.Empty))
					{
						img.sprite = storySprites.sprQuestionMark;
					}
					else
					{
						img.sprite = storySprites.GetQuestItemSprite(phaseIdx+1,0);
					}
					// Slots that are not yet collected get a pale, half-transparent tint.
					img.color = new Color (0.7f, 0.8f, 0.9f, 0.5f);
				}

				// Each panel has five slots. Any slot past this phase's item count is blanked with
				// the transparent sprite.
				for (int i = phaseItemCount; i < 5; i++) {
					Image img = questListPanel [phaseIdx].transform.FindChild ("QuestPanelItem" + (i + 1)).GetComponent<Image> ();
					img.sprite = objSprites.sprAlpha;
				}
			}
		} else {
			// Blocks of each earlier phase are turned to stone. Phase 1 blocks are marked "B" and
			// phase i blocks "B" plus i, so phase 3 converts the cells marked "B" and "B2".
			for (int i = 1; i < gameInfo.phase; i++) {
				string s = i.ToString ();
				if (i == 1)
					s = string.Empty;

				for (int j = gameInfo.mapTopIdx; j <= gameInfo.mapBottomIdx; j++) {
					for (int k = gameInfo.mapLeftIdx; k <= gameInfo.mapRightIdx; k++) {
						string l = gameInfo.mapInfo [j, k];
						if (l.Equals ("B" + s)) {
							objImages [j, k].sprite = sprStone;
						}
					}
				}
			}

			// Later phases redraw all tiles and then all monsters, passing false instead of true.
			for (int i = gameInfo.mapTopIdx; i <= gameInfo.mapBottomIdx; i++) {
				for (int j = gameInfo.mapLeftIdx; j <= gameInfo.mapRightIdx; j++) {
					string s = gameInfo.mapInfo [i, j];
					DrawSpriteAtPosition (s, i, j, true);
				}
			}

			for (int i = gameInfo.mapTopIdx; i <= gameInfo.mapBottomIdx; i++) {
				for (int j = gameInfo.mapLeftIdx; j <= gameInfo.mapRightIdx; j++) {
					string s = gameInfo.mapInfo [i, j];
					DrawMonsters (s, i, j, false);
				}
			}
		}

		// The current phase's quest box gets the current-phase sprite; phase must be at least 1
		// for this index.
		questListPanel [gameInfo.phase - 1].GetComponent<Image>().sprite = objSprites.sprQuestBoxCurrent;

		infiniteMoveContinueButtonCG.blocksRaycasts = true;

		bDoFrameAnimation = true;
        // Gesture detection is turned back on only when no "MenuPanel" object exists in the scene.
        if (GameObject.Find("MenuPanel") == null)
        {
            SetStopDetectGesture(false);
        }
        // The help text is chosen one second after the map is drawn.
        Invoke("SetTutorialHelpText", 1f);
    }

    /// <summary>
    /// Only the listed chapter, level and phase combinations show a hint; any other stage shows
    /// none.
    /// </summary>
    void SetTutorialHelpText()
    {
        if (gameInfo.chapter == 1)
        {
            if (gameInfo.level == 1)
            {
                if (gameInfo.phase == 1)
                {
                    ShowTutorialHelpText(TUTORIALTEXT.BasicMove);
                }
                else if (gameInfo.phase == 2)
                {
                    ShowTutorialHelpText(TUTORIALTEXT.Connected);
                }
                else if (gameInfo.phase == 3)
                {
                    ShowTutorialHelpText(TUTORIALTEXT.BasicMove);
                }
                else if (gameInfo.phase == 4)
                {
                    ShowTutorialHelpText(TUTORIALTEXT.Connected);
                }
                else if (gameInfo.phase == 5)
                {
                    ShowTutorialHelpText(TUTORIALTEXT.BasicMove);
                }
                else if (gameInfo.phase == 6)
                {
                    ShowTutorialHelpText(TUTORIALTEXT.Connected);
                }
            }
            else if (gameInfo.level == 2)
            {
                if (gameInfo.phase == 1)
                {
                    ShowTutorialHelpText(TUTORIALTEXT.Connected);
                }
                else if (gameInfo.phase == 2)
                {
                    ShowTutorialHelpText(TUTORIALTEXT.BasicMove);
                }
                else if (gameInfo.phase == 3)
                {
                    ShowTutorialHelpText(TUTORIALTEXT.Connected);
                }
            }
            else if (gameInfo.level == 5 && gameInfo.phase == 3)
            {
                ShowTutorialHelpText(TUTORIALTEXT.Goblin);
            }
            else if (gameInfo.level == 7 && gameInfo.phase == 1)
            {
                ShowTutorialHelpText(TUTORIALTEXT.Flame);
            }
            else if (gameInfo.level == 8 && gameInfo.phase == 1)
            {
                ShowTutorialHelpText(TUTORIALTEXT.Demon);
            }
            else if (gameInfo.level == 10 && gameInfo.phase == 1)
            {
                ShowTutorialHelpText(TUTORIALTEXT.Goblin);
            }
        }
        else if (gameInfo.chapter == 2)
        {
            if (gameInfo.level == 2)
            {
                if (gameInfo.phase == 1)
                {
                    ShowTutorialHelpText(TUTORIALTEXT.Forest);
                }
            }
        }
    }

    /// <summary>
    /// The status is set before the coroutine starts, because the coroutine reads it straight away
    /// to pick its text. The handle is stored only when no hint is showing, so the coroutine that
    /// HideTutorialHelpText stops is the one running the display timer.
    /// </summary>
    void ShowTutorialHelpText(TUTORIALTEXT eTT)
    {
        eTutorialStatus = eTT;
        IEnumerator tutorialHelpPanel = ShowTutorialHelpTextCR();
        if (!isTutorialHelpTextShowing) IETutorialHelpPanel = tutorialHelpPanel;
        StartCoroutine(tutorialHelpPanel);
    }

    /// <summary>
    /// The shared play time goes back to 5 seconds, so the next hint starts from a fresh timer.
    /// </summary>
    void HideTutorialHelpText()
    {
        if(IETutorialHelpPanel != null) StopCoroutine(IETutorialHelpPanel);
        isTutorialHelpTextShowing = false;
        goTutorialHelpPanel.SetActive(false);
        tutorialHelpTextPlayTime = 5.0f;
    }

    /// <summary>
    /// Most texts play for 10 seconds, while InfiniteMove and StopOnly keep the 5-second default.
    /// The panel text is replaced even when a hint is already showing.
    /// </summary>
    IEnumerator ShowTutorialHelpTextCR()
    {
        float playTime = 5.0f;
        switch (eTutorialStatus)
        {
            case TUTORIALTEXT.BasicMove:
                {
                    txtTutorialHelp.text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_HELP_BASIC_MOVE");
                    playTime = 10.0f;
                    break;
                }
            case TUTORIALTEXT.Connected:
                {
                    txtTutorialHelp.text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_HELP_CONNECTED");
                    playTime = 10.0f;
                    break;
                }
            case TUTORIALTEXT.InfiniteMove:
                {
                    txtTutorialHelp.text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_HELP_INFINITE_MOVE");
                    break;
                }
            case TUTORIALTEXT.StopOnly:
                {
                    txtTutorialHelp.text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_HELP_STOP_ONLY");
                    break;
                }
            case TUTORIALTEXT.Flame:
                {
                    txtTutorialHelp.text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_HELP_FLAME");
                    playTime = 10.0f;
                    break;
                }
            case TUTORIALTEXT.Goblin:
                {
                    txtTutorialHelp.text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_HELP_GOBLIN");
                    playTime = 10.0f;
                    break;
                }
            case TUTORIALTEXT.Demon:
                {
                    txtTutorialHelp.text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_HELP_DEMON");
                    playTime = 10.0f;
                    break;
                }
            case TUTORIALTEXT.Forest:
                {
                    txtTutorialHelp.text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_HELP_FOREST");
                    playTime = 10.0f;
                    break;
                }
            case TUTORIALTEXT.Nice:
                {
                    txtTutorialHelp.text = localString.GetLocalizedStringInStoryMode("STORY_TUTORIAL_HELP_NICE");
                    playTime = 10.0f;
                    break;
                }
        }
        goTutorialHelpPanel.SetActive(true);
        // The first hint runs the timer. A later hint only adds its time to the shared limit and
        // ends. For example, if a 10-second hint is joined after 4 seconds by another 10-second
        // hint, the panel hides 20 seconds after the first one started and shows the newer text.
        if (!isTutorialHelpTextShowing)
        {
            isTutorialHelpTextShowing = true;
            float timePassed = 0.0f;
            tutorialHelpTextPlayTime = playTime;
            while (true)
            {
                // A zero-second wait resumes on a later frame, and each pass adds that frame's
                // deltaTime. The limit is re-read every frame, so time added by another call is
                // honoured.
                yield return new WaitForSeconds(0.0f);
                timePassed += Time.deltaTime;
                if (timePassed >= tutorialHelpTextPlayTime)
                {
                    break;
                }
            }
            goTutorialHelpPanel.SetActive(false);
            isTutorialHelpTextShowing = false;
        }
        else
        {
            tutorialHelpTextPlayTime += playTime;
        }
        yield return null;
    }

    void DoHairbandPRAnimaion()
    {
        // The hairband animation is considered only when at least one monster type has a count
        // above zero.
        if (gameInfo.monsterACount > 0 || gameInfo.monsterBCount > 0 || gameInfo.monsterCCount > 0)
        {
            // It starts only once a monster has been killed this stage and the animation has not
            // yet played this stage.
            if (bKilledMyMonsterAtThisStage && !bHairBandPRAnimationPlayedAtThisStage)
            {
                bDoHairBandPRAnimation = false;
                StartCoroutine(DoHairBandPRAnimationCR());
            }
        }
    }
}
