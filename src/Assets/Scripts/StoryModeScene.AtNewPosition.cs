/*
 * Runs the scene's steps once the hero reaches a new cell, plus two timed panels.
 * DoActionAtNewPosition waits for the monster B and C animations, collects a current-phase quest
 * item on the hero's cell, and either clears the phase once all its items are in or lets monster B
 * step toward the hero. TutorialAnimationCR and DoHairBandPRAnimationCR move their panels frame by
 * frame until their flags turn false.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public partial class StoryModeScene : MonoBehaviour
{
	IEnumerator DoActionAtNewPosition(DIRECTION dir)
	{
		// WaitForSeconds(0f) checks again about once a frame, so the item check runs only after
		// the monsters' animations end.
		while (!IsAllMonsterBMovingFinished())
			yield return new WaitForSeconds(0f);

		while (!IsAllMonsterCMovingFinished())
			yield return new WaitForSeconds(0f);

		timePassedForCharRestAnimation = 0;

		string key = "P" + gameInfo.phase;
		for (int i = 0; i < gameInfo.questItemArrY.Count; i++) {
			if (gameInfo.questItemCollectedStatus[i] == StoryModeGameInfo.QUESTITEMSTATUS.COLLECTED
				|| gameInfo.questItemArrY[i] != gameInfo.charPos.Y || gameInfo.questItemArrX[i] != gameInfo.charPos.X)
				continue;

			gameInfo.questItemCollectedStatus[i] = StoryModeGameInfo.QUESTITEMSTATUS.COLLECTED;
			// The nth item collected lights slot QuestPanelItem n of this phase's quest list.
			gameInfo.itemGetCount[key] = (int)gameInfo.itemGetCount[key] + 1;
			efManager.PlayEffect(EF.Effect.GetQuestItem);
			objImages[gameInfo.charPos.Y, gameInfo.charPos.X].sprite = objSprites.sprAlpha;
			questListPanel[gameInfo.phase - 1].transform.FindChild("QuestPanelItem" + gameInfo.itemGetCount[key]).GetComponent<Image>().color = Color.white;

			// When the count reaches phaseCount, e.g. 2 for two P1 cells, the phase clears and
			// monster B does not move this turn.
			if ((int)gameInfo.itemGetCount[key] == (int)gameInfo.phaseCount[key]) {
				DoPhaseClearAnimationAndIncreasePhaseNumber();
				yield break;
			}
		}

		MoveMonsterB(dir);
	}

	void MoveMonsterB(DIRECTION dir)
	{
		isMoving = false;

		for (int i = 0; i < gameInfo.monsterBArrY.Count; i++) {
			if (gameInfo.monsterBStatus[i] != StoryModeGameInfo.MONSTERSTATUS.Alive)
				continue;

			POSITION from;
			from.Y = gameInfo.monsterBArrY[i];
			from.X = gameInfo.monsterBArrX[i];
			POSITION to = MonsterBStep.Toward(from, gameInfo.charPos, CanMonsterMoveTo);
			if (to.Y == from.Y && to.X == from.X)
				continue;

			// Toward changes only one axis, so testing the vertical change first gives the exact
			// facing.
			DIRECTION monsterDir = to.Y < from.Y ? DIRECTION.Up : (to.Y > from.Y ? DIRECTION.Down : (to.X < from.X ? DIRECTION.Left : DIRECTION.Right));
			gameInfo.monsterBArrY[i] = to.Y;
			gameInfo.monsterBArrX[i] = to.X;
			isMonsterBMoving[i] = true;
			StartCoroutine(MoveMonsterBAndCheckHitHeroSmoothly(i, from.Y, from.X, to.Y, to.X, monsterDir));

			if (to.Y == gameInfo.charPos.Y && to.X == gameInfo.charPos.X)
				ProcessMonsterHitsHero(DIRECTION.Undefined, GameOverScript.CAUSEOFDEATH.MonsterB);
		}
	}

	IEnumerator TutorialAnimationCR()
	{
		// A second call while one runs only redraws the arrows and leaves the running loop in
		// charge.
		bool bAlreadyAnimating = bDoTutorialAnimation;
		bDoTutorialAnimation = true;
		cgTutorialPanel.gameObject.SetActive(true);
		cgTutorialPanel.transform.localPosition = Vector3.zero;

		// the arrows go on the map once it is drawn
		yield return new WaitForSeconds(0f);
		ClearTutorialArrowOnMap();
		DrawTutorialArrowOnMap(tutorialDir);
		if (bAlreadyAnimating)
			yield break;
		tutorialAnimationStep = 0;
		timePassedForTutorialAnimation = 0f;

		while (bDoTutorialAnimation) {
			yield return new WaitForSeconds(0f);

			// The loop also ends when bDoTutorialAnimation turns false.
			if (isMoving && lastMove == tutorialDir)
				break;

			timePassedForTutorialAnimation += Time.deltaTime;
			if (timePassedForTutorialAnimation >= 0.02f) {
				timePassedForTutorialAnimation = 0f;
				// the finger swipes 25 steps the tutorial's way, then starts over
				tutorialAnimationStep = (tutorialAnimationStep == 25) ? 0 : tutorialAnimationStep + 1;
				// Every 0.02 seconds the finger moves 6 units further, up to 150 at step 25, while
				// the swipe image fades from opaque to clear.
				float distance = 6f * tutorialAnimationStep;
				imgFinger.transform.localPosition = new Vector3(
					tutorialDir == DIRECTION.Left ? -distance : (tutorialDir == DIRECTION.Right ? distance : 0f),
					tutorialDir == DIRECTION.Down ? -distance : (tutorialDir == DIRECTION.Up ? distance : 0f));
				imgSwipe.color = new Color(1f, 1f, 1f, 1f - tutorialAnimationStep / 25f);
			}
		}

		bDoTutorialAnimation = false;
		ClearTutorialArrowOnMap();
		cgTutorialPanel.transform.localPosition = new Vector3(0f, 1280f, 0f);
		cgTutorialPanel.gameObject.SetActive(false);
	}

	IEnumerator DoHairBandPRAnimationCR()
	{
		bHairBandPRAnimationPlayedAtThisStage = true;
		bDoHairBandPRAnimation = true;
		hairBandAnimationStep = 0;
		goHairBandPRPanel.SetActive(true);
		goHairBandPRPanel.transform.localPosition = new Vector3(720f, 0f);
		float timePassed = 0f;

		while (bDoHairBandPRAnimation) {
			yield return new WaitForSeconds(0f);
			timePassed += Time.deltaTime;
			float x = goHairBandPRPanel.transform.localPosition.x;

			if (hairBandAnimationStep == 0) {
				// slides in from the right
				x = System.Math.Max(0f, x - 1440f * Time.deltaTime);
				if (x <= 0f) {
					hairBandAnimationStep++;
					timePassed = 0f;
				}
			} else if (hairBandAnimationStep == 1) {
				// stays for a while
				if (timePassed >= 3f)
					hairBandAnimationStep++;
			} else {
				// and slides out to the left
				x -= 1440f * Time.deltaTime;
				if (x <= -720f)
					bDoHairBandPRAnimation = false;
			}
			goHairBandPRPanel.transform.localPosition = new Vector3(x, 0f);
		}

		goHairBandPRPanel.SetActive(false);
	}
}
