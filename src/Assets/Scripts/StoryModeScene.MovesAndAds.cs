/*
 * Handles the scene-level flow around interstitial ads and stores move counts as offset-encoded
 * strings. One method decides, from the play count or a force flag, whether an ad is due. The
 * caller then stores the follow-up action and either shows the ad or runs the action at once. When
 * the ad closes, the callback clears the flag and runs the stored action, so the action must be
 * stored before the ad is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using UnityEngine.Advertisements;

public partial class StoryModeScene : MonoBehaviour 
{
	public enum ActionAfterShowingInterstitial
	{
		GoToMainScene,
		ContinueGameByRetryButton,
		StageClearGoToMain,
		StageClearRetry,
		StageClearGoNextStage,
		RevivalPopUp,
		Undefined,
	}
	/// <summary>
	/// The banner ads are torn down only while bHairBandPurchased is false. After the delay, the
	/// scene loads asynchronously and the coroutine polls until it finishes.
	/// </summary>
	IEnumerator LoadScene(string sceneName, float delay)
	{
		if(bHairBandPurchased == false)
		{
			myAdmob.HideAndDestroyAll();
		}
		yield return new WaitForSeconds(delay);
		AsyncOperation async = SceneManager.LoadSceneAsync(sceneName);
		while(!async.isDone) 
		{
			yield return new WaitForSeconds(0.0f);
		}
		yield return null;
	}
	public enum DIRECTION
	{
		Up,
		Down,
		Left,
		Right,
		Undefined
	}

	/// <summary>
	/// The move count is kept as text: an offset is added, then a fixed suffix is appended after a
	/// dot. For example, 10 is stored as "5262.4asdf712rg".
	/// </summary>
	private void SetStageMoves(int moves)
	{
		stageMoves = (moves + 5252).ToString() + ".4asdf712rg";
	}
	/// <summary>
	/// The getter parses the text before the first dot and subtracts the same offset. For
	/// "5262.4asdf712rg" it parses 5262 and returns 10.
	/// </summary>
	private int GetStageMoves()
	{
		return int.Parse(stageMoves.Substring(0, stageMoves.IndexOf("."))) - 5252;
	}
	/// <summary>
	/// This uses the same scheme with its own offset and suffix, so each setter must stay paired
	/// with its getter.
	/// </summary>
	private void SetCurrentQuestMoves(int moves)
	{
		currentQuestMoves = (moves + 9878).ToString() + ".98s7df98y2";
	}
	private int GetCurrentQuestMoves()
	{
		return int.Parse(currentQuestMoves.Substring(0, currentQuestMoves.IndexOf("."))) - 9878;
	}
	private void SetStageBestMoves(int moves)
	{
		stageBestMoves = (moves + 3945).ToString() + ".av98a0er7g";
	}
	private int GetStageBestMoves()
	{
		return int.Parse(stageBestMoves.Substring(0, stageBestMoves.IndexOf("."))) - 3945;
	}

	public enum TUTORIALTEXT
	{
		BasicMove,
		Connected,
		InfiniteMove,
		StopOnly,
		Flame,
		Goblin,
		Demon,
		Forest,
		Nice,
		Undefined
	}

	/// <summary>
	/// An ad is due on every fifth play, including a count of 0. It is skipped for chapter 1 levels
	/// below 6. For example, a count of 10 shows an ad in chapter 2 but not at chapter 1 level 3.
	/// </summary>
	void CheckPlayCountConditionAndDetermineSetToShowInterstitial(bool bForce = false)
	{
		if(bForce == true)
		{
			SetShowInterstitial(true);
			return ;
		}

		bool bToggle = false;
		if(GetPlayCount() % 5 == 0)
		{
				if(gameInfo.chapter == 1 && gameInfo.level < 6)
				{
					print("skip interstitial");
					bToggle = false;
				}
				else
				{
					bToggle = true;
				}
		}
		SetShowInterstitial(bToggle);
	}
	void SetShowInterstitial(bool flag)
	{
		bShowInterstitialThisTime = flag;
	}
	/// <summary>
	/// The action is stored first so that OnInterstitialAdClosed can run it later if the ad is
	/// shown.
	/// </summary>
	void ShowInterstitialWhenConditionSatisfiedAndDoActionAfterShowingOrNow(ActionAfterShowingInterstitial action)
	{
		actionAfterInterstitial = action;

		if(bShowInterstitialThisTime == true)
		{
			myAdmob.ShowInterstitial();
		}
		else
		{
			DoActionAfterShowingInterstitial();
		}
	}
	public void OnInterstitialAdClosed()
	{
		// The flag is cleared before the action runs, so the next ad needs a new decision.
		bShowInterstitialThisTime = false;
		DoActionAfterShowingInterstitial();
	}
	public void DoActionAfterShowingInterstitial()
	{
		if(actionAfterInterstitial == ActionAfterShowingInterstitial.GoToMainScene)
		{
			GoMainScene();
		}
		else if(actionAfterInterstitial == ActionAfterShowingInterstitial.ContinueGameByRetryButton)
		{
			gameOver.HideGameOverPanel();
			if(gameInfo.phase == 1)
			{
				gameOver.HideGameOverPanel();
				ContinueGame();
			}
			else
			{
				// The second argument is true here and false in the RevivalPopUp branch below.
				StartCoroutine(CallRevivalPopUp(gameInfo.chapter == 1 && gameInfo.level < 6, true));
			}
		}
		else if(actionAfterInterstitial == ActionAfterShowingInterstitial.StageClearGoToMain)
		{
			GoMainScene();
		}
		else if(actionAfterInterstitial == ActionAfterShowingInterstitial.StageClearRetry)
		{
			ContinueGame();
		}
		else if(actionAfterInterstitial == ActionAfterShowingInterstitial.StageClearGoNextStage)
		{
			// Setting the step to 4 and resetting the timer and counter resumes the quest-complete
			// animation. The tutorial panel is moved off screen and hidden.
			questCompleteAnimationStep = 4;
			timePassedForQuestCompleteAnimation = 0.0f;
			questCompleteMoveCount = 0;
			bDoTutorialAnimation = false;
			cgTutorialPanel.transform.localPosition = new Vector3(0, 1280, 0);
			cgTutorialPanel.gameObject.SetActive(false);
		}
		else if(actionAfterInterstitial == ActionAfterShowingInterstitial.RevivalPopUp)
		{
			if(gameInfo.phase == 1)
			{
				gameOver.HideGameOverPanel();
				ContinueGame();
			}
			else
			{
				StartCoroutine(CallRevivalPopUp(gameInfo.chapter == 1 && gameInfo.level < 6, false));
			}
		}
	}

}
