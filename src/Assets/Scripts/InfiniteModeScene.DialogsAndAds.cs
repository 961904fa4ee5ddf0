/*
 * Runs the infinite mode's story dialog, the optional interstitial ad and the return to the Main
 * scene. CallDialog builds the dialog panel, waits for its DialogScript and hands it the
 * unlocked-episode count; closing the dialog destroys the panel and moves on to the next level.
 * Ending dialogs and revival go through
 * ShowInterstitialWhenConditionSatisfiedAndDoActionAfterShowingOrNow, which stores the follow-up
 * action in actionAfterInterstitial. It then either shows an ad, whose close callback runs that
 * action, or runs the action at once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public partial class InfiniteModeScene : MonoBehaviour
{
    public enum ActionAfterShowingInterstitial
    {
        GoToMainScene = 0,
        RevivalPopUp
    , Undefined
    }

    public enum DIRECTION
    {
        Up = 0
    , Down
    , Left
    , Right
    , Undefined
    }

    IEnumerator CallDialog()
    {
        GameObject dialogPanel;
        dialogPanel = Instantiate(Resources.Load<GameObject>("Prefabs/DialogPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity);
        yield return new WaitForEndOfFrame();
        dialogPanel.transform.SetParent(GameObject.Find("Canvas").transform, false);
        dialogPanel.name = "DialogPanel";
        DialogScript ds = dialogPanel.transform.FindChild("DialogManager").GetComponent<DialogScript>();
        // Polls once per frame until DialogScript reports Initialized, so dialog text is loaded
        // and shown only after that.
        while (!ds.Initialized)
        {
            yield return new WaitForSeconds(0f);
        }
        // Counts the '1' characters in the stored episode string; for example "1101000000000000"
        // gives 3, and the default string gives 0.
        int unlockedEpisodeCount = 0;
        string gotEpisodeStr = SecuredPlayerPrefs.GetString("GotEpisode", "0000000000000000");
        for(int i = 0; i < gotEpisodeStr.Length; i++)
        {
            if(gotEpisodeStr.Substring(i,1).Equals("1"))
            {
                unlockedEpisodeCount++;
            }
        }
        ds.LoadDialogString(unlockedEpisodeCount);
        ds.DialogStep = 0;
        ds.ShowDungeonDialog();
    }

    public void OnDialogClosed()
    {
        GameObject dialogPanel = GameObject.Find("DialogPanel");
        Destroy(dialogPanel);
        GoToNextLevel();
    }

    public void OnEventEndingDialogClosed()
    {

        ResetVariablesWhenGameOver();
        // Written and saved before the interstitial, so it is stored whichever path later reaches
        // GoMainScene.
        SecuredPlayerPrefs.SetString("StartMainSceneWith", "DUNGEON");
        SecuredPlayerPrefs.Save();
        ShowInterstitialWhenConditionSatisfiedAndDoActionAfterShowingOrNow(ActionAfterShowingInterstitial.GoToMainScene);
    }

    public void GoMainScene()
    {
        loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();
        StartCoroutine(LoadScene("Main", 1f));
    }

    IEnumerator LoadScene(string sceneName, float delay)
    {
        // Ads are torn down before leaving the scene unless the hair band purchase flag is set.
        if (!bHairBandPurchased)
        {
            myAdmob.HideAndDestroyAll();
        }
        yield return new WaitForSeconds(delay);
        AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
        // Yields each frame until the asynchronous load finishes.
        while (!async.isDone)
        {
            yield return new WaitForSeconds(0f);
        }
        yield return null;
    }

    /// <summary>
    /// Both paths end with bShowInterstitialThisTime set to true.
    /// </summary>
    private void CheckPlayCountConditionAndDetermineSetToShowInterstitial(bool bForce = false)
    {
        if(bForce)
        {
            SetShowInterstitial(true);
            return;
        }
        
        bool bFlag = false;
        bFlag = true;
        SetShowInterstitial(bFlag);
    }

    void SetShowInterstitial(bool flag)
    {
        bShowInterstitialThisTime = flag;
    }
    void ShowInterstitialWhenConditionSatisfiedAndDoActionAfterShowingOrNow(ActionAfterShowingInterstitial action)
    {
        // Stored first because on the ad path the action runs later, from OnInterstitialAdClosed.
        actionAfterInterstitial = action;
        if(bShowInterstitialThisTime)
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
        // Cleared so the next call runs its action directly unless the flag is set again.
        bShowInterstitialThisTime = false;
        DoActionAfterShowingInterstitial();
    }

    public void DoActionAfterShowingInterstitial()
    {
        // Undefined matches neither branch and does nothing.
        if(actionAfterInterstitial == ActionAfterShowingInterstitial.GoToMainScene)
        {
            GoMainScene();
        }
        else if(actionAfterInterstitial == ActionAfterShowingInterstitial.RevivalPopUp)
        {
            // In room "A1" the game restarts instead of offering the revival pop-up.
            if(gameInfo.roomName.Equals("A1"))
            {
                gameOver.HideGameOverPanel();
                StartNewGame();
            }
            else
            {
                StartCoroutine(CallRevivalPopUp());
            }
        }
    }
}
