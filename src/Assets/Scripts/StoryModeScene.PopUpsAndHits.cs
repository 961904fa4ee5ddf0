/*
 * Runs what follows the end of a story-mode stage or a hero–monster collision: it advances the
 * phase or level, shows the reward, dialog, review, mode-unlock, revival and shop pop-ups, and
 * sends analytics events. A finished quest enters IncreasePhaseAndCheckLevelClear, which leads to
 * a bonus reward pop-up or a story dialog, and their close handlers lead on to GoToNextLevel or
 * the main scene. Each pop-up is loaded from a Resources prefab, parented to "Canvas" after one
 * frame and renamed, so GameObject.Find and the On...Closed handlers can locate it. Collisions go
 * through ProcessMonsterHitsHero, which spends the sword to kill the monster and resume the move,
 * or starts the game-over animation. The methods share gameInfo, the reused analytics dict,
 * swordAvaiable and the gesture lock set by SetStopDetectGesture.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Analytics;


public partial class StoryModeScene : MonoBehaviour {

	/// <summary>
	/// Runs when a quest finishes. It clears the clear-animation and movement flags and moves
	/// questClearImage to local x -880. It then finishes the level when the current phase equals
	/// clearLevelPhaseNumber, or otherwise advances to the next phase.
	/// </summary>
	void IncreasePhaseAndCheckLevelClear () {

		bDoQuestClearAnimation = false;

		isMoving = false;
		questClearImage.transform.localPosition = new Vector3 (-880, 15);

		// Chapter 0 marks bonus stages. These end with a gold reward pop-up, whose close handler
		// heads to the main scene. Story chapters open a dialog instead, whose close handler leads
		// to GoToNextLevel.
		if (gameInfo.phase == gameInfo.clearLevelPhaseNumber) {
			
			//Clear Level

			//Is it Bonus stage?
			if (gameInfo.chapter == 0) {
				//Show PopUp
				StartCoroutine (ShowBonusStageClearPopUp ());

			} else {
				StartCoroutine (CallDialog (gameInfo.chapter, gameInfo.level));	
			}


		} else {
			
			// The hero's current cell becomes startPos, so the next phase begins where this one
			// ended.
			gameInfo.startPos.Y = gameInfo.charPos.Y;
			gameInfo.startPos.X = gameInfo.charPos.X;
			
			gameInfo.SetPhase (gameInfo.phase + 1);	//Update HUD too
			
			// The redraw must follow the phase change, because CanHeroMoveTo compares boundary
			// cells' phase digits against gameInfo.phase.
			DrawGameMap (false);

		}

	}

	/// <summary>
	/// The zero-second wait still yields, so the work happens on a later frame. Whether the reward
	/// was already given is read from the secured pref "BonusRewardGot" plus the level, e.g.
	/// "BonusRewardGot3" for bonus level 3. A value of 0 shows and grants 300 gold; any other value
	/// shows the already-received message without the gold row.
	/// </summary>
	IEnumerator ShowBonusStageClearPopUp () {
		
		print ("ShowBonusStageClearPopUp1");

		yield return new WaitForSeconds (0f);

		if (SecuredPlayerPrefs.GetInt("BonusRewardGot"+gameInfo.level.ToString(), 0) == 0) {

			print ("ShowBonusStageClearPopUp2");

			goBonusStageRewardPopUpPanel.transform.FindChild ("PopUpMessage").GetComponent<Text> ().text = localString.GetLocalizedStringInStoryMode ("STORY_BONUS_MSG");
			// The message sits at y 86 so there is room for the gold image and value below it.
			goBonusStageRewardPopUpPanel.transform.FindChild ("PopUpMessage").localPosition = new Vector3 (63, 86);
			goBonusStageRewardPopUpPanel.transform.FindChild ("RewardGoldValue").GetComponent<Text> ().text = "300";
			goBonusStageRewardPopUpPanel.transform.FindChild ("PopUpMessage").GetComponent<Text> ().text = localString.GetLocalizedStringInStoryMode ("STORY_BONUS_MSG");

			// Gold is credited when the pop-up opens, not when it is closed.
			util.SetGold (util.GetGold () + 300);

			print ("ShowBonusStageClearPopUp3");

		} else {

			print ("ShowBonusStageClearPopUp4");

			goBonusStageRewardPopUpPanel.transform.FindChild ("PopUpMessage").GetComponent<Text> ().text = localString.GetLocalizedStringInStoryMode ("STORY_BONUS_MSG_ALREADY");
			// With the gold row hidden, the message is lowered to y 70.
			goBonusStageRewardPopUpPanel.transform.FindChild ("PopUpMessage").localPosition = new Vector3 (63, 70);
			goBonusStageRewardPopUpPanel.transform.FindChild ("GoldImage").gameObject.SetActive (false);
			goBonusStageRewardPopUpPanel.transform.FindChild ("RewardGoldValue").gameObject.SetActive (false);

			print ("ShowBonusStageClearPopUp5");
		}

		// The panel is activated only after its texts and layout are set, so it never appears
		// half-filled.
		goBonusStageRewardPopUpPanel.SetActive (true);

	}



	/// <summary>
	/// Players who own the hairband never get an interstitial. For everyone else, the play-count
	/// check decides. In both cases GoToMainScene is handed over as the action that follows the
	/// interstitial step.
	/// </summary>
	public void OnBonusStageClearPopUpClosed () {


		if (bHairBandPurchased) {
			SetShowInterstitial (false);
		} else {
			CheckPlayCountConditionAndDetermineSetToShowInterstitial (false);
		}

		ShowInterstitialWhenConditionSatisfiedAndDoActionAfterShowingOrNow (ActionAfterShowingInterstitial.GoToMainScene);
	}



	/// <summary>
	/// Loads the dialog prefab and waits for the frame to end before attaching it to the Canvas. It
	/// then waits for DialogScript to report Initialized before loading the strings for this
	/// chapter and level and showing the dialog from step 0.
	/// </summary>
	IEnumerator CallDialog(int ch, int lv) {

		// Instantiating PopUp Panel
		GameObject obj = Instantiate( Resources.Load<GameObject>("Prefabs/DialogPanel").gameObject, new Vector3(0,0,0), Quaternion.identity);
		yield return new WaitForEndOfFrame();
		// Passing false keeps the prefab's local position, rotation and scale relative to the
		// Canvas instead of preserving its world placement.
		obj.transform.SetParent (GameObject.Find("Canvas").transform, false);
		obj.name = "DialogPanel";

		// PopUp Manager Setting
		DialogScript ds = obj.transform.FindChild ("DialogManager").GetComponent<DialogScript>();
		// Polls once per frame. If Initialized never becomes true, the dialog is never filled or
		// shown.
		while (!ds.Initialized) {
			yield return new WaitForSeconds(0);
		}

		ds.LoadDialogString (ch, lv);
		ds.DialogStep = 0;
		ds.ShowStoryDialog ();

	}

	/// <summary>
	/// The dialog is found by the name given in CallDialog. After chapter 1 level 5, a review
	/// prompt appears unless "DoNotShowReviewPopUp" is set. Input stays locked while the prompt is
	/// up, and moving on is left to OnReviewPopUpClosed.
	/// </summary>
	public void OnDialogClosed () {

		GameObject goDialog = GameObject.Find ("DialogPanel");
		Destroy (goDialog);

		if (gameInfo.chapter == 1 && gameInfo.level == 5 && SecuredPlayerPrefs.GetInt ("DoNotShowReviewPopUp", 0) == 0) {

			SetStopDetectGesture (true);
			StartCoroutine (CallReviewPopUpCR (0));

		} else {
			// The stage and quest move counters are reset only after GoToNextLevel has set up the
			// next level.
			GoToNextLevel ();
			SetStageMoves (0);
			SetCurrentQuestMoves (0);
		}

	}

	/// <summary>
	/// waitTime adds an optional delay after the end-of-frame wait. OnDialogClosed passes 0, so
	/// only the frame wait applies there.
	/// </summary>
	IEnumerator CallReviewPopUpCR(float waitTime = 0) {

		// Instantiating PopUp Panel
		GameObject obj = Instantiate( Resources.Load<GameObject>("Prefabs/ReviewPopUpPanel").gameObject, new Vector3(0,0,0), Quaternion.identity);
		yield return new WaitForEndOfFrame();
		if (waitTime > 0) {
			yield return new WaitForSeconds (waitTime);
		}
		obj.transform.SetParent (GameObject.Find("Canvas").transform, false);
		obj.name = "ReviewPopUpPanel";
	}


	public void OnReviewPopUpClosed () {

		// Gestures are unlocked only when there is no MenuPanel or it is inactive, so an open menu
		// keeps input blocked.
		GameObject goMenu = GameObject.Find ("MenuPanel");
		if (goMenu == null) {
			SetStopDetectGesture (false);
		} else {
			if (!goMenu.gameObject.activeSelf) {
				SetStopDetectGesture (false);
			}
		}


		GoToNextLevel ();
		SetStageMoves (0);
		SetCurrentQuestMoves (0);

	}



	/// <summary>
	/// Maps a quest-item sprite name to the sprite for state idx. An empty name gives the first
	/// sprQuestItem sprite. Any unlisted name, including "npc_bonus" from
	/// GetLastQuestItemSpriteName, gives the transparent sprAlpha. An idx outside the state array's
	/// range throws.
	/// </summary>
	Sprite GetSpriteBySpriteName(string sName, int idx = 0) {

		//idx: Story Mode Quest Item has 4 states
		/*
		 * 0: 기본
		 * 1: 선택
		 * 2: 완료
		 * 3: 선택+완료
		 * */


		switch (sName) {

		case "npc_priest":

			return charSprites.sprNPCPriest[idx];

		case "npc_apple":

			return charSprites.sprNPCApple[idx];

		case "npc_girl":

			return charSprites.sprNPCGirl [idx];

		case "npc_knight":

			return charSprites.sprNPCKnight[idx];

		case "npc_girl_dead":

			return charSprites.sprNPCGirlDead[idx];

		case "npc_master":

			return charSprites.sprNPCMaster[idx];

		case "npc_princess":

			return charSprites.sprNPCPrincess[idx];

		case "":

			return sprQuestItem[0];

		default:

			return objSprites.sprAlpha;

		}



	}

	/// <summary>
	/// Turns chapter and level into one running index, (ch - 1) * 10 + lv, then looks up a fixed
	/// name for it. For example, chapter 2 level 3 gives 13, which is "npc_master". Indices above
	/// 27 fall to default and return an empty string.
	/// </summary>
	string GetLastQuestItemSpriteName(int ch, int lv) {

		string sSpriteName = string.Empty;


		int gameIndex = (ch - 1) * 10 + lv;
		// Any chapter 0 (bonus) level from 1 to 10 gives a negative index. For example, level 3
		// gives -10 + 3 = -7, which is clamped to 0, so every such bonus level maps to
		// "npc_bonus".
		if (gameIndex < 1) {
			gameIndex = 0;
		}


		switch (gameIndex) {

		case 0:
			sSpriteName = "npc_bonus";
			break;

		case 1:
			sSpriteName = "npc_priest";
			break;

		case 2:
			sSpriteName = "npc_priest";
			break;

		case 3:
			sSpriteName = "npc_apple";
			break;

		case 4:
			sSpriteName = "npc_girl";
			break;

		case 5:
			sSpriteName = "npc_knight";
			break;	

		case 6:
			sSpriteName = "npc_girl_dead";
			break;

		case 7:
			sSpriteName = "npc_master";
			break;

		case 8:
			sSpriteName = "";
			break;

		case 9:
			sSpriteName = "npc_knight";

			break;

		case 10:
			sSpriteName = "";

			break;

		case 11:
			sSpriteName = "npc_master";

			break;
			
		case 12:
			sSpriteName = "";

			break;
			
		case 13:
			sSpriteName = "npc_master";
			break;

		case 14:
			sSpriteName = "";
			break;

		case 15:
			sSpriteName = "";
			break;

		case 16:
			sSpriteName = "npc_master";
			break;
			
		case 17:
			sSpriteName = "";
			break;

		case 18:
			sSpriteName = "";
			break;

		case 19:
			sSpriteName = "npc_master";
			break;
			
		case 20:
			sSpriteName = "";
			break;
			
		case 21:
			sSpriteName = "npc_master";
			break;

		case 22:
			sSpriteName = "npc_princess";
			break;

		case 23:
			sSpriteName = "npc_knight";
			break;

		case 24:
			sSpriteName = "npc_master";
			break;

		case 25:
			sSpriteName = "npc_princess";
			break;

		case 26:
			sSpriteName = "";
			break;

		case 27:
			sSpriteName = "";
			break;

		default:

			break;

		}


		return sSpriteName;
	}

	/// <summary>
	/// Called by name through Invoke in GoToNextLevel, 0.7 s after the mode-unlock branch is taken.
	/// </summary>
	void PlayGetTrophyEffectWithDelay() {

		efManager.PlayEffect (EF.Effect.GetTrophy);

	}

	/// <summary>
	/// Counts a play and logs "StoryModePlayed" with game_started_by "next_stage". It then resets
	/// the sword, hides the quest list, increments level and resets phase to 1. Finally it
	/// branches: mode unlock, chapter rollover, all clear, or an ordinary next level.
	/// </summary>
	public void GoToNextLevel() {

		IncreasePlayCount ();

		dict.Clear ();
		dict ["game_started_by"] = "next_stage";
		Analytics.CustomEvent("StoryModePlayed", dict);

		// Only hairband owners start each level with a sword; others start without one.
		if (bHairBandPurchased) {
			swordAvaiable = true;
		} else {
			swordAvaiable = false;
		}

		// Exactly six quest list panels are hidden, so questListPanel must hold at least six
		// entries.
		for (int i = 0; i < 6; i++) {
			questListPanel [i].alpha = 0;
		}

		gameInfo.level++;
		gameInfo.phase = 1;

		// The one-time unlock pop-up after level 1-2 takes precedence. This branch does not load
		// or draw the new map; OnModeUnlockPopUpClosed does that once the pop-up closes.
		if (gameInfo.chapter == 1 && gameInfo.level == 3 && bModesUnlockedJustBefore) {

			//1-2 Clear후 First 모드 화면 Trophy 흥분 예정.
			//1-3 진입전에 Trophy 흥분을 하고 보여준다.
			bModesUnlockedJustBefore = false;

			//Trophy Effect
			Invoke("PlayGetTrophyEffectWithDelay", 0.7f);

			//Show PopUp
			StartCoroutine (CallModeUnLockPopUp ());
		}
		else if (gameInfo.level > gameInfo.MAX_LEVEL) {

			// Passing MAX_LEVEL moves to level 1 of the next chapter.
			gameInfo.chapter++;

			/*
			 * Chapter로 구별
			 * bonus는 chapter가 0 
			 * Chapter 1	Lv 1~7
			 * Chapter 2	Lv 1~7
			 * Chapter 3	Lv 1~7
			 * */

			gameInfo.level = 1;

			// The flag is cleared before SetMapInfo loads the new level's map.
			gameInfo.IsMonsterArrFinished = false;
			gameInfo.SetMapInfo (gameInfo.chapter, gameInfo.level);

			DrawGameMap (false); 

			dict.Clear ();
			// The analytics stage number is (chapter - 1) * 10 + level, written with two digits.
			// Chapter 2 level 3 gives "Stage13Started", or "Stage13StartedEasy" on easy
			// difficulty. Bonus stages use the level alone, e.g. "StageBonus03Started".
			int level = (gameInfo.chapter - 1) * 10 + gameInfo.level -1;
			dict ["gold"] = util.GetGold ();
			if (gameInfo.chapter > 0) {
				if (isDifficultyEasy) {
					Analytics.CustomEvent("Stage" + (level + 1).ToString("D2") + "StartedEasy", dict);
				} else {
					Analytics.CustomEvent("Stage" + (level + 1).ToString("D2") + "Started", dict);
				}
			} else {
				if (isDifficultyEasy) {
					Analytics.CustomEvent("StageBonus" + (gameInfo.level).ToString("D2") + "StartedEasy", dict);
				} else {
					Analytics.CustomEvent("StageBonus" + (gameInfo.level).ToString("D2") + "Started", dict);
				}
			}
		}
		else if (gameInfo.chapter == 3 && gameInfo.level > 7) {
			//AllClear
			//MainScene으로 이동하다.

			AllClear ();
		}
		else {
			gameInfo.IsMonsterArrFinished = false;
			gameInfo.SetMapInfo (gameInfo.chapter, gameInfo.level);

			DrawGameMap (false);  

			dict.Clear ();
			int level = (gameInfo.chapter - 1) * 10 + gameInfo.level -1;
			dict ["gold"] = util.GetGold ();
			if (gameInfo.chapter > 0) {
				if (isDifficultyEasy) {
					Analytics.CustomEvent("Stage" + (level + 1).ToString("D2") + "StartedEasy", dict);
				} else {
					Analytics.CustomEvent("Stage" + (level + 1).ToString("D2") + "Started", dict);
				}
			} else {
				if (isDifficultyEasy) {
					Analytics.CustomEvent("StageBonus" + (gameInfo.level).ToString("D2") + "StartedEasy", dict);
				} else {
					Analytics.CustomEvent("StageBonus" + (gameInfo.level).ToString("D2") + "Started", dict);
				}
			}
		}
		
	}
	

	/// <summary>
	/// If a CommonPopUpPanel already exists, the coroutine yields once and shows nothing, so two
	/// common pop-ups never stack.
	/// </summary>
	IEnumerator CallModeUnLockPopUp() {

		if (GameObject.Find ("CommonPopUpPanel") != null) {
			yield return null;
		}
		else {
			// Instantiating PopUp Panel
			GameObject obj = Instantiate (Resources.Load<GameObject> ("Prefabs/CommonPopUpPanel").gameObject, new Vector3 (0, 0, 0), Quaternion.identity);
			yield return new WaitForEndOfFrame ();
			obj.transform.SetParent (GameObject.Find ("Canvas").transform, false);
			obj.name = "CommonPopUpPanel";
			
			// PopUp Manager Setting
			obj.transform.FindChild ("CommonPopUpManager").GetComponent<CommonPopUpScript> ().SetCaller (CommonPopUpScript.POPUPCALLER.Story_ModeUnLocked);
			obj.transform.FindChild ("CommonPopUpManager").GetComponent<CommonPopUpScript> ().SetPopUpMessageText (localString.GetLocalizedStringInStoryMode ("STORY_MODE_UNLOCKED"), TextAnchor.MiddleLeft);
			obj.transform.FindChild ("CommonPopUpManager").GetComponent<CommonPopUpScript> ().SetOKButtonText (localString.GetLocalizedStringInCommon ("COMMON_OK"));
		}
	}

	/// <summary>
	/// Finishes the map setup and the stage-start analytics that GoToNextLevel left undone in its
	/// unlock branch. It uses the same event names as GoToNextLevel.
	/// </summary>
	public void OnModeUnlockPopUpClosed () {
		efManager.PlayEffect (EF.Effect.Close);

		gameInfo.IsMonsterArrFinished = false;
		gameInfo.SetMapInfo (gameInfo.chapter, gameInfo.level);
		
		DrawGameMap (false); 

		dict.Clear ();
		int level = (gameInfo.chapter - 1) * 10 + gameInfo.level -1;
		dict ["gold"] = util.GetGold ();
		if (gameInfo.chapter > 0) {
			if (isDifficultyEasy) {
				Analytics.CustomEvent("Stage" + (level + 1).ToString("D2") + "StartedEasy", dict);
			} else {
				Analytics.CustomEvent("Stage" + (level + 1).ToString("D2") + "Started", dict);
			}
		} else {
			if (isDifficultyEasy) {
				Analytics.CustomEvent("StageBonus" + (gameInfo.level).ToString("D2") + "StartedEasy", dict);
			} else {
				Analytics.CustomEvent("StageBonus" + (gameInfo.level).ToString("D2") + "Started", dict);
			}
		}

	}

	/// <summary>
	/// Stores "StartMainSceneWith" as "STORY" and saves it, unlocks the achievement that matches
	/// the difficulty, and then leaves for the main scene.
	/// </summary>
	void AllClear() {

		SecuredPlayerPrefs.SetString ("StartMainSceneWith", "STORY");
		SecuredPlayerPrefs.Save ();

		if (isDifficultyEasy) {
			GSC.GameServiceClass.Instance.UnlockAchievement ("ACHIEVEMENT_ID_ALL_CLEAR_EASY", false);
		} else {
			GSC.GameServiceClass.Instance.UnlockAchievement ("ACHIEVEMENT_ID_ALL_CLEAR", false);
		}
		GoMainScene ();
	}

	/// <summary>
	/// Right after a revival, a hit costs nothing. The monster is removed, the interrupted move
	/// continues and input is unlocked. Otherwise an available sword is spent to kill the monster;
	/// without one, the game ends.
	/// </summary>
	void ProcessMonsterHitsHero(DIRECTION dir, GameOverScript.CAUSEOFDEATH cod = GameOverScript.CAUSEOFDEATH.Undefnied) {

		if (bJustRevivedBefore) {
			efManager.PlayEffect (EF.Effect.MonsterAttack);
			RemoveMonster (cod);
			ContinueMove (dir);
			SetStopDetectGesture (false);
			return;
		}

		if (swordAvaiable) {

			// The sword is cleared before the animation starts, so a second hit in the same move
			// cannot use it again.
			swordAvaiable = false;

			DoMonsterKillAnimation (dir, cod);

		} 
		else {
			efManager.PlayEffect (EF.Effect.MonsterAttack);
			DoGameOverAnimation (cod);
		}

	}

	/// <summary>
	/// The monster is removed from the grid first. Input is then locked and any queued nextMove is
	/// dropped, so no swipe runs during the kill animation. The interrupted move resumes once
	/// CheckKillMonsterAnimationFinished sees the animation end.
	/// </summary>
	void DoMonsterKillAnimation(DIRECTION dir, GameOverScript.CAUSEOFDEATH cod) {

		RemoveMonster (cod);

		SetStopDetectGesture (true);
		this.nextMove = DIRECTION.Undefined;
		killMonster.DoKillMonsterAnimation((KillMonsterScript.KILLMONSTERTYPE)cod);	//cod and killMonster uses same enum order.
	
		StartCoroutine (CheckKillMonsterAnimationFinished (dir));
	}

	/// <summary>
	/// Marks every monster of the given kind on the hero's cell as Dead and blanks its image. Its
	/// position lists, status list and image array are assumed to share indices. Any other cause of
	/// death changes nothing.
	/// </summary>
	void RemoveMonster(GameOverScript.CAUSEOFDEATH cod) {

		if (cod == GameOverScript.CAUSEOFDEATH.MonsterA) {

			for (int i = 0; i < gameInfo.monsterAArrY.Count; i++) {

				if (gameInfo.monsterAArrY [i] == gameInfo.charPos.Y && gameInfo.monsterAArrX [i] == gameInfo.charPos.X) {
					gameInfo.monsterAStatus[i] = StoryModeGameInfo.MONSTERSTATUS.Dead;
					monsterAImages [i].sprite = objSprites.sprAlpha;
				}
			}

		} else if (cod == GameOverScript.CAUSEOFDEATH.MonsterB) {

			for (int i = 0; i < gameInfo.monsterBArrY.Count; i++) {

				if (gameInfo.monsterBArrY [i] == gameInfo.charPos.Y && gameInfo.monsterBArrX [i] == gameInfo.charPos.X) {
					gameInfo.monsterBStatus[i] = StoryModeGameInfo.MONSTERSTATUS.Dead;
					monsterBImages [i].sprite = objSprites.sprAlpha;
				}
			}

		} else if (cod == GameOverScript.CAUSEOFDEATH.MonsterC) {

			for (int i = 0; i < gameInfo.monsterCArrY.Count; i++) {

				if (gameInfo.monsterCArrY [i] == gameInfo.charPos.Y && gameInfo.monsterCArrX [i] == gameInfo.charPos.X) {
					gameInfo.monsterCStatus[i] = StoryModeGameInfo.MONSTERSTATUS.Dead;
					monsterCImages [i].sprite = objSprites.sprAlpha;
				}
			}

		}

	}

	/// <summary>
	/// Waits 0.1 s, then polls once per frame until the kill animation stops. After that it resumes
	/// the move, unlocks input and refreshes the sword icon, which now shows sprSword00 because the
	/// sword was spent.
	/// </summary>
	IEnumerator CheckKillMonsterAnimationFinished(DIRECTION dir) {

		yield return new WaitForSeconds (0.1f);

		while (killMonster.BDoFrameAnimation) {
			yield return new WaitForSeconds (0.0f);
		}

		ContinueMove (dir);
		SetStopDetectGesture (false);
		goScrollSwordBox.transform.FindChild ("SwordImage").GetComponent<Image> ().sprite = swordAvaiable ? objSprites.sprSword : objSprites.sprSword00;
		
	}

	/// <summary>
	/// Resumes motion in dir by calling the matching Move method with true. For Undefined, only
	/// isMoving is cleared.
	/// </summary>
	void ContinueMove(DIRECTION dir) {

		isMoving = false;

		switch (dir) {

		case DIRECTION.Up:

			MoveUp (true);

			break;

		case DIRECTION.Down:

			MoveDown(true);

			break;

		case DIRECTION.Left:

			MoveLeft(true);

			break;

		case DIRECTION.Right:

			MoveRight(true);

			break;
		}
	}

	/// <summary>
	/// A death by any monster kind sets bKilledMyMonsterAtThisStage. StopAllCoroutines halts every
	/// coroutine on this component, including monster animations and pending pop-ups, before the
	/// game-over animation begins with input locked.
	/// </summary>
	void DoGameOverAnimation(GameOverScript.CAUSEOFDEATH cod = GameOverScript.CAUSEOFDEATH.Undefnied) {

		if (cod == GameOverScript.CAUSEOFDEATH.MonsterA || cod == GameOverScript.CAUSEOFDEATH.MonsterB || cod == GameOverScript.CAUSEOFDEATH.MonsterC) {
			bKilledMyMonsterAtThisStage = true;
		}

		StopAllCoroutines ();

		bDoTutorialAnimation = false;

		SetStopDetectGesture (true);
		gameOver.DoGameOverAnimation (cod);
	}




	/// <summary>
	/// Stops the continue button's bounce and restores the hero sprite for the current animation
	/// frame, using the hairband variant for owners. The interstitial is turned off before the
	/// retry action is handed over.
	/// </summary>
	public void OnRetryButtonClicked() {

		efManager.PlayEffect (EF.Effect.Select);

		GameObject.Find ("InfiniteMoveContinueButton").GetComponent <BoingBoing> ().StopBoingBoingScript();

		isMovingOnEmpty = false;

		if (bHairBandPurchased) {
			characterImage.sprite = objSprites.sprHeroHB[charAnimationIdx];
		}
		else {
			characterImage.sprite = objSprites.sprHero[charAnimationIdx];
		}

		if (bHairBandPurchased) {

			SetShowInterstitial (false);

		} else {

			SetShowInterstitial (false);
		}

		ShowInterstitialWhenConditionSatisfiedAndDoActionAfterShowingOrNow (ActionAfterShowingInterstitial.ContinueGameByRetryButton);

	}


	/// <summary>
	/// Same reset as the retry handler. Here, players without the hairband go through the
	/// play-count interstitial check, and the follow-up action opens the revival pop-up.
	/// </summary>
	public void GameOverContinueButtonClicked() {
	
		efManager.PlayEffect (EF.Effect.Select);

		GameObject.Find ("InfiniteMoveContinueButton").GetComponent <BoingBoing> ().StopBoingBoingScript();

		isMovingOnEmpty = false;

		if (bHairBandPurchased) {
			characterImage.sprite = objSprites.sprHeroHB[charAnimationIdx];
		}
		else {
			characterImage.sprite = objSprites.sprHero[charAnimationIdx];
		}

		if (bHairBandPurchased) {
			
			SetShowInterstitial (false);
			
		} else {

			CheckPlayCountConditionAndDetermineSetToShowInterstitial (false);
		}

		ShowInterstitialWhenConditionSatisfiedAndDoActionAfterShowingOrNow (ActionAfterShowingInterstitial.RevivalPopUp);

	}


	/// <summary>
	/// bFree switches the revival pop-up to its scroll-use mode. bRetryButtonClicked passes the
	/// current phase to it.
	/// </summary>
	IEnumerator CallRevivalPopUp(bool bFree, bool bRetryButtonClicked = false) {
		
		
		// Instantiating PopUp Panel
		GameObject obj = Instantiate( Resources.Load<GameObject>("Prefabs/RevivalPopUpPanel").gameObject, new Vector3(0,0,0), Quaternion.identity);
		yield return new WaitForEndOfFrame();
		obj.transform.SetParent (GameObject.Find("Canvas").transform, false);
		obj.name = "RevivalPopUpPanel";

		if (bFree) {

			obj.transform.FindChild ("RevivalManager").GetComponent<RevivalPopUpScript> ().SetUseScrollToBeFree ();
		}

		if (bRetryButtonClicked) {

			obj.transform.FindChild ("RevivalManager").GetComponent<RevivalPopUpScript> ().SetOnRetryButtonClickedStatus(gameInfo.phase);
		}

	}

	/// <summary>
	/// Revives through ContinueGame and logs the resurrection as "no_retry".
	/// </summary>
	public void OnRevivalPopUpRetryButtonClicked() {

		gameOver.HideGameOverPanel ();

		dict.Clear ();
		dict ["resurrected_by"] = "no_retry";
		Analytics.CustomEvent("StoryModeResurrect", dict);

		ContinueGame ();
	}

	public void OnUseScrollButtonClicked() {
		gameOver.HideGameOverPanel ();

		// The scroll count label is refreshed from the "ScrollCount" pref before reviving.
		goScrollSwordBox.transform.FindChild ("ScrollCountValue").GetComponent<Text> ().text = SecuredPlayerPrefs.GetInt("ScrollCount", 0).ToString();

		dict.Clear ();
		dict ["resurrected_by"] = "scroll";
		Analytics.CustomEvent("StoryModeResurrect", dict);

		ContinueGameWithRevival ();
	}


	/// <summary>
	/// Hides the game-over panel and hands control to the ads manager with REVIVAL status. The
	/// revival itself is not done here.
	/// </summary>
	public void OnRevivalRewardVideoButtonClicked() {

		gameOver.HideGameOverPanel ();

		//Show Unity Ads
		unityAdsManager.RefreshGameSceneObject();
		unityAdsManager.ShowAdsButtonClicked (ZENRATIAUnityAdsScript.VIDEOADS_CALLSTATUS.REVIVAL, 0);

	}

	/// <summary>
	/// Sets "ShowAdsStatus" back to Undefined and saves it, logs the resurrection as "video_ads",
	/// and then revives.
	/// </summary>
	void OnRevivalShowRewardVideoFinished () {
		//Reset Ads Status
		SecuredPlayerPrefs.SetInt ("ShowAdsStatus", (int)ZENRATIAUnityAdsScript.VIDEOADS_CALLSTATUS.Undefined);
		SecuredPlayerPrefs.Save ();

		dict.Clear ();
		dict ["resurrected_by"] = "video_ads";
		Analytics.CustomEvent("StoryModeResurrect", dict);

		ContinueGameWithRevival ();
	}





	public void OnCallShopButtonClicked () {

		// Ignored while the hero moves or input is locked. Otherwise input stays locked until
		// OnShopPopUpClosed.
		if (isMoving || stopDetectGesture) {
			return;
		} else {

			efManager.PlayEffect (EF.Effect.Select);

			SetStopDetectGesture (true);
			StartCoroutine (CallShopPopUp ());

		}
	}

	IEnumerator CallShopPopUp(){

		// Instantiating PopUp Panel
		GameObject obj = Instantiate( Resources.Load<GameObject>("Prefabs/ShopPopUpPanel").gameObject, new Vector3(0,0,0), Quaternion.identity);
		yield return new WaitForEndOfFrame();
		obj.transform.SetParent (GameObject.Find("Canvas").transform, false);
		obj.name = "ShopPopUpPanel";

		//Shine Effect
		obj.transform.FindChild("ShopManager").GetComponent<ShopPopUpScript>().DoShineAnimation(1);

	}


	public void OnShopPopUpClosed() {

		// Input is unlocked only if no revival or menu panel remains, so a pop-up underneath keeps
		// gestures blocked. The gold label is refreshed in every case.
		if (GameObject.Find ("RevivalPopUpPanel") == null && GameObject.Find("MenuPanel") == null) {
			SetStopDetectGesture (false);	
		}

		txtGoldBoxCurrentHave.text = util.GetGold ().ToString ();
	}


	public void OnShopPopUpBuyHairBandSuccess () {

		// The ownership flag is re-read from the "BetaHairBandPurchased" pref. The sword is
		// granted at once, the layout is rearranged for owners and all myAdmob ads are hidden.
		if (SecuredPlayerPrefs.GetInt ("BetaHairBandPurchased", 0) == 1) {
			bHairBandPurchased = true;
		} else {
			bHairBandPurchased = false;
		}
		swordAvaiable = true;
		goScrollSwordBox.transform.FindChild ("SwordImage").GetComponent<Image> ().sprite = swordAvaiable ? objSprites.sprSword : objSprites.sprSword00;

		ReArrangeForHairBandUser ();
		myAdmob.HideAndDestroyAll ();
	}

	public void OnShopPopUpBuyScrollSuccess () {
		goScrollSwordBox.transform.FindChild ("ScrollCountValue").GetComponent<Text> ().text = SecuredPlayerPrefs.GetInt("ScrollCount", 0).ToString();
	}

	public void OnShopPopUpBuyPortalSuccess () {
	}


	public void OnShopPopUpBuyGoldPack1Success () {
	}

	public void OnShopPopUpBuyGoldPack2Success () {
	}




	/// <summary>
	/// A mapInfo cell starting with "B" blocks the hero unless its second character is a phase
	/// digit greater than the current phase. For example, "B3" is passable in phases 1 and 2 and
	/// blocked from phase 3 on. Any other first character is passable.
	/// </summary>
	bool CanHeroMoveTo(int y, int x) {

		string sMap = gameInfo.mapInfo [y, x];

		if (sMap.Substring (0, 1).Equals ("B")) { //B:Boundary  O:Activation L:Line

			if (sMap.Length > 1) {

				// Only one character is read, so a phase number has a single digit; a non-digit
				// makes int.Parse throw.
				int nPhase = int.Parse (sMap.Substring (1, 1));

				if (nPhase > gameInfo.phase) {
					return true;
				} else {
					return false;
				}

			} else {
				return false;
			}

		} else {
			return true;
		}

	}
	bool IsStoneOnPosYX (int y, int x) {

		// Every "B" cell counts as stone whatever its phase digit, unlike CanHeroMoveTo. An empty
		// cell string throws in Substring.
		if (gameInfo.mapInfo [y, x].Substring (0, 1).Equals ("B")) {
			return true;
		} else {
			return false;
		}
	}



	/// <summary>
	/// Resets this monster's animation step, overshoot count and running flag, then starts the
	/// animation as a separate coroutine and returns right away.
	/// </summary>
	IEnumerator DoMonsterCStopAnimation(int monIdx, DIRECTION dir) {

		MonsterCStopAnimationStep [monIdx] = 0;
		MonsterCStopOverMoveCount [monIdx] = 0;
		bDoMonsterCStopAnimation [monIdx] = true;

		StartCoroutine (MonsterCStopAnimationCR (monIdx, dir));
		yield return null;
	}

	/// <summary>
	/// A timer-driven state machine for one monster, ticking once 0.02 s has accumulated. Step 0
	/// pushes the image 6 units toward lastMove. Step 1 holds until more than 0.1 s has passed.
	/// Step 2 pulls it back 3, 2 and 1 units over three ticks, 6 in total. Step 3 snaps it to its
	/// grid cell and ends the loop.
	/// </summary>
	IEnumerator MonsterCStopAnimationCR(int monIdx, DIRECTION dir) {

		if (gameInfo.monsterCStatus[monIdx] == StoryModeGameInfo.MONSTERSTATUS.Alive) {

			while (bDoMonsterCStopAnimation [monIdx]) {

				yield return new WaitForSeconds (0.0f);

				timePassedForMonsterCStopAnimation [monIdx] += Time.deltaTime;

				if (timePassedForMonsterCStopAnimation [monIdx] >= 0.02f) {

					if (MonsterCStopAnimationStep [monIdx] == 0) {

						float fX = monsterCImages [monIdx].transform.localPosition.x;
						float fY = monsterCImages [monIdx].transform.localPosition.y;

						switch (lastMove) {

						case DIRECTION.Up:
							fY += 6;
					
							break;

						case DIRECTION.Down:
							fY -= 6;
				
							break;
							
						case DIRECTION.Left:
							fX -= 6;
		
							break;
							
						case DIRECTION.Right:
							fX += 6;
		
							break;
						}


						monsterCImages [monIdx].transform.localPosition = new Vector3 (fX, fY);

						MonsterCStopAnimationStep [monIdx] += 1;

						timePassedForMonsterCStopAnimation [monIdx] = 0;

					} else if (MonsterCStopAnimationStep [monIdx] == 1) {

						if (timePassedForMonsterCStopAnimation [monIdx] > 0.1f) {
							MonsterCStopAnimationStep [monIdx] += 1;

							timePassedForMonsterCStopAnimation [monIdx] = 0;
						}

					} else if (MonsterCStopAnimationStep [monIdx] == 2) {

						float fX = monsterCImages [monIdx].transform.localPosition.x;
						float fY = monsterCImages [monIdx].transform.localPosition.y;

						// The pull-back shrinks each tick: counts 0, 1, 2 give 3, 2, 1 units. The
						// timer is not reset between these ticks, so after the first they run on
						// consecutive frames.
						for (int i = 0; i < (3 - MonsterCStopOverMoveCount [monIdx]); i ++) {

							switch (lastMove) {
							case DIRECTION.Up:
								fY -= 1;
					
								break;
							
							case DIRECTION.Down:
								fY += 1;
					
								break;
							
							case DIRECTION.Left:
								fX += 1;
					
								break;
							
							case DIRECTION.Right:
								fX -= 1;

								break;
							}
						}

						monsterCImages [monIdx].transform.localPosition = new Vector3 (fX, fY);

						MonsterCStopOverMoveCount [monIdx] += 1;

						if (MonsterCStopOverMoveCount [monIdx] > 2) {
							MonsterCStopAnimationStep [monIdx] += 1;
							MonsterCStopOverMoveCount [monIdx] = 0;

							timePassedForMonsterCStopAnimation [monIdx] = 0;
						}

					} else if (MonsterCStopAnimationStep [monIdx] == 3) {

						monsterCImages [monIdx].transform.localPosition = GetPositionByGameMapIndex (gameInfo.monsterCArrY [monIdx], gameInfo.monsterCArrX [monIdx]);

						bDoMonsterCStopAnimation [monIdx] = false;
					}

				}

			}

		}
		// A monster that is not alive skips the animation and comes straight here. In both cases
		// the movement flag is cleared and the stopped monster is processed.
		isMonsterCMoving [monIdx] = false;
		ProcessStoppedOrInfiniteMovedMonsterC (dir, monIdx);
	}

	/// <summary>
	/// Resets the hero's animation step and overshoot count, sets the running flag, starts
	/// HeroStopAnimationCR and returns right away.
	/// </summary>
	IEnumerator DoHeroStopAnimation(DIRECTION dir) {

		heroStopAnimationStep = 0;
		heroStopOverMoveCount = 0;
		bDoHeroStopAnimation = true;

		StartCoroutine(HeroStopAnimationCR (dir));
		yield return null;
	}



}
