using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Advertisements;

/// <summary>
/// Wraps Unity Ads. Callbacks live in single fields, so only one ShowAd call is tracked at a time.
/// </summary>
public class ZENRATIAUnityAdsScript : MonoBehaviour
{
    public bool showWarningLogs = true;
    public bool showErrorLogs = true;
    public bool showInfoLogs = false;
    public bool showDebugLogs = false;
    public bool enableTestMode = false;

    private bool initialized = false;

    /// <summary>
    /// Shared by all instances and cleared before each reward event is filled.
    /// </summary>
    private static Dictionary<string, object> dict = new Dictionary<string, object>();

    private System.Action _handleFinished = null;
    private System.Action _handleSkipped = null;
    private System.Action _handleFailed = null;
    private System.Action _onContinue = null;

    private GameObject goGameScene;

	public enum VIDEOADS_CALLSTATUS
	{
		Undefined = 0,
		REVIVAL = 1,
		MAIN_GOLD = 2,
		DUNGEON_RANDOM_ITEM = 3,
		TIMEATTACK_DOUBLE_GOLD = 4
	}

	private VIDEOADS_CALLSTATUS callStatus = VIDEOADS_CALLSTATUS.Undefined;
	
    private void Start()
    {
        // It is necessary to call Initialize before anything else
        // (in case game is using Unity Ads services elsewhere)
        if (!initialized)
        {
            // Initialize only polls; this script never starts Unity Ads itself.
            Initialize();
        }
    }

    void Awake()
    {
    }

	private void Initialize()
	{
        StartCoroutine(LogWhenUnityAdsIsInitialized());
    }
    
	/// <summary>
	/// 유니티 광고가 초기화가 되었는지 체크
	/// </summary>
	/// <returns></returns>
    IEnumerator LogWhenUnityAdsIsInitialized()
    {
        // Polls every 0.1 s and keeps waiting for as long as Unity Ads stays uninitialized.
        do
		{
			yield return new WaitForSeconds(0.1f);  
		} while (!Advertisement.isInitialized);
        initialized = true;
        yield break;
    }

	/// <summary>
	/// Checks if an ad is currently being shown.
	/// </summary>
    public bool isShowing {
        get {
            return Advertisement.isShowing;
        }
    }

	/// <summary>
	/// Checks whether the current platform and/or device supports Unity Ads.
	/// </summary>
    public bool isSupported { 
        get {
            return Advertisement.isSupported;
        }
    }

	/// <summary>
	/// Checks if Unity Ads has been successfully initialized.
	/// </summary>
	public bool isInitialized {
		get {
			return Advertisement.isInitialized;
		}
	}

	/// <summary>
	/// Checks if an ad placement is ready to show an ad.
	/// </summary>
	/// <returns><c>true</c>, if ready was ised, <c>false</c> otherwise.</returns>
	public bool IsReady()
    {
        return IsReady(null);
    }

	/// <summary>
	/// zoneID 해당 지역의 광고가 준비되었는지 체크
	/// </summary>
	/// <returns><c>true</c>, if ready was ised, <c>false</c> otherwise.</returns>
	/// <param name="zoneID">Zone ID. 비디오 광고: rewardedVideo, 웹뷰 광고: rewardedVideoZone.</param>
	public bool IsReady(string zoneID)
    {
        // An empty zone ID becomes null, which Unity Ads takes as the default placement.
        if (string.IsNullOrEmpty(zoneID))
            zoneID = null;


        return Advertisement.IsReady(zoneID);
    }



    
	/// <summary>
	/// zoneID 가 NULL인 상태로 광고를 불러옴. ex) ShowAd();
	/// </summary>
    public void ShowAd()
    {
        ShowAd(null, null, null, null, null);
    }

    /// <summary>
	/// 광고창 표시.
    /// </summary>
	/// <param name="zoneID">Zone ID. 비디오 광고: rewardedVideo, 웹뷰 광고: rewardedVideoZone.</param>
    public void ShowAd(string zoneID)
    {
        ShowAd(zoneID, null, null, null, null);
    }
    
	/// <summary>
	/// zoneID를 설정한 상태로 광고를 불러옴. ex) ShowAd("rewardedVideo");
	/// </summary>
	/// <param name="zoneID">Zone ID. 비디오 광고: rewardedVideo, 웹뷰 광고: rewardedVideoZone.</param>
	/// <param name="handleFinished">Handle finished.</param>
    public void ShowAd(string zoneID, System.Action handleFinished)
    {
        ShowAd(zoneID, handleFinished, null, null, null);
    }
    
	/// <summary>
	/// zoneID를 설정한 상태로 광고를 불러옴. 광고 완료 여부 체크 가능.
	/// </summary>
	/// <param name="zoneID">Zone ID. 비디오 광고: rewardedVideo, 웹뷰 광고: rewardedVideoZone.</param>
	/// <param name="handleFinished">Handle finished.</param>
	/// <param name="handleSkipped">Handle skipped.</param>
    public void ShowAd(string zoneID, System.Action handleFinished, System.Action handleSkipped)
    {
        ShowAd(zoneID, handleFinished, handleSkipped, null, null);
    }
	
	/// <summary>
	/// zoneID를 설정한 상태로 광고를 불러옴. 광고 완료 여부, 실패 체크 가능.
	/// </summary>
    /// <param name="zoneID">Zone ID. 비디오 광고: rewardedVideo, 웹뷰 광고: rewardedVideoZone.</param>
    /// <param name="handleFinished">Handle finished.</param>
	/// <param name="handleSkipped">Handle skipped.</param>
	/// <param name="handleFailed">Handle failed.</param>
    public void ShowAd(string zoneID, System.Action handleFinished, System.Action handleSkipped, System.Action handleFailed)
    {
        ShowAd(zoneID, handleFinished, handleSkipped, handleFailed, null);
    }
	
	/// <summary>
	/// zoneID를 설정한 상태로 광고를 불러옴. 모든 상황 체크 가능
	/// </summary>
    /// <param name="zoneID">Zone ID. 비디오 광고: rewardedVideo, 웹뷰 광고: rewardedVideoZone.</param>
    /// <param name="handleFinished">Handle finished.</param>
	/// <param name="handleSkipped">Handle skipped.</param>
	/// <param name="handleFailed">Handle failed.</param>
	/// <param name="onContinue">On continue.</param>
    public void ShowAd(string zoneID, System.Action handleFinished, System.Action handleSkipped, System.Action handleFailed, System.Action onContinue)
    {
        if (string.IsNullOrEmpty(zoneID))
            zoneID = null;

        // These replace the callbacks of any earlier call. A second ShowAd before the first result
        // means the first caller's callbacks never run.
        _handleFinished = handleFinished;
        _handleSkipped = handleSkipped;
        _handleFailed = handleFailed;
        _onContinue = onContinue;

        // When no ad is ready, Failed is reported before ShowAd returns, so handleFailed and
        // onContinue run synchronously.
        if(Advertisement.IsReady(zoneID)) 
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show(zoneID, options);
        }
        else HandleShowResult(ShowResult.Failed);
			
    }

 
	/// <summary>
	/// onContinue runs after every outcome, Failed included, and after the outcome's own callback.
	/// </summary>
	private void HandleShowResult (ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                if (!object.ReferenceEquals(_handleFinished, null))
                    _handleFinished.Invoke();
                
                // The reward logic runs only for Finished; a skipped video gives nothing.
                OnShowVideoFinished();
                break;
            
            case ShowResult.Skipped:
                if (!object.ReferenceEquals(_handleSkipped, null))
                    _handleSkipped.Invoke();
                break;

        case ShowResult.Failed:
            if (!object.ReferenceEquals(_handleFailed, null))
                _handleFailed.Invoke();
            break;
        }

        if (!object.ReferenceEquals(_onContinue, null))
            _onContinue.Invoke();
    }

	private void OnShowVideoFinished()
    {
        GameObject.Find("EFManager").GetComponent<EF>().PlayEffect(EF.Effect.GetItem2);

        // Counts every finished video, whatever requested it.
        SecuredPlayerPrefs.SetInt("WatchVideoCount", SecuredPlayerPrefs.GetInt("WatchVideoCount", 0) + 1);
        SecuredPlayerPrefs.Save();

        dict.Clear();
		// goGameScene must be set through RefreshGameSceneObject before any rewarded video
		// finishes.
		if(callStatus == VIDEOADS_CALLSTATUS.REVIVAL)
        {
            goGameScene.SendMessage("OnRevivalShowRewardVideoFinished");
            
            // The stored reward is reset only for a revival.
            SecuredPlayerPrefs.SetInt("ShowAdsReward", 0);
            SecuredPlayerPrefs.Save();

            // "main" matches no case here, so it is logged as undefined_resurrected.
            switch (GetUserCurrentGameModeString())
            {
                case "story":
                    dict["game_mode"] = "story_resurrected";
                break;

                case "dungeon":
                    dict["game_mode"] = "dungeon_resurrected";
                break;

                case "timeattack":
                    dict["game_mode"] = "timeattack_resurrected";
                break;

                default:
                    dict["game_mode"] = "undefined_resurrected";
                break;
            }
        }
		else if(callStatus == VIDEOADS_CALLSTATUS.MAIN_GOLD)
        {
            goGameScene.SendMessage("OnMainGoldShowRewardVideoFinished");
                
            dict["game_mode"] = "main_reward";
        }
        else if(callStatus == VIDEOADS_CALLSTATUS.TIMEATTACK_DOUBLE_GOLD)
        {
            goGameScene.SendMessage("OnDoubleRewardsVideoFinished");

            dict["game_mode"] = "timeattack_double_reward";
        }
        else if(callStatus == VIDEOADS_CALLSTATUS.DUNGEON_RANDOM_ITEM)
        {
            goGameScene.SendMessage("OnTreasureRewardVideoFinished");

            dict["game_mode"] = "dungeon_random_item";
        }
        else
        {
            dict["game_mode"] = "undefined";
        }

        Analytics.CustomEvent("RewardVideoWatched", dict);
    }

    /// <summary>
    /// Checks run in order Main, story, dungeon, time attack, and the first component found wins.
    /// An object named GameSceneManager must exist.
    /// </summary>
    private string GetUserCurrentGameModeString()
    {
        string retStr = "undefined";
        GameObject goGameSceneManager = GameObject.Find("GameSceneManager");

        if(goGameSceneManager.GetComponent<Main>() != null)
        {
            return "main";
        }

        if(goGameSceneManager.GetComponent<StoryModeScene>() != null)
        {
            return "story";
        }

        if(goGameSceneManager.GetComponent<InfiniteModeScene>() != null)
        {
            return "dungeon";
        }

        if(goGameSceneManager.GetComponent<TimeAttackModeScene>() != null)
        {
            return "timeattack";
        }

        return retStr;
    }

    public void RefreshGameSceneObject()
    {
        goGameScene = GameObject.Find("GameSceneManager");
    }

	public void SetVideoAdsCallStatus(VIDEOADS_CALLSTATUS cs)
    {
        callStatus = cs;
    }

    /// <summary>
    /// callStatus changes even when no ad is ready. In that case nothing is saved or shown and no
    /// callback runs.
    /// </summary>
    public void ShowAdsButtonClicked(VIDEOADS_CALLSTATUS callType, int reward = 0)
    {
        SetVideoAdsCallStatus(callType);

        if(Advertisement.IsReady("rewardedVideo")) 
        {
            // The pending call type and reward are saved before the video starts.
            SecuredPlayerPrefs.SetInt("ShowAdsStatus", (int)callType);
            SecuredPlayerPrefs.SetInt("ShowAdsReward", reward);
            SecuredPlayerPrefs.Save();

            // No callbacks are passed, so the reward reaches the scene only through SendMessage in
            // OnShowVideoFinished.
            ShowAd("rewardedVideo");
			
        }
    }
}
