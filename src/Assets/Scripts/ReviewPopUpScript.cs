/*
 * Runs the review request pop-up: after setup it fades the panel in, animates a hero image and
 * offers No, Later and Yes. No and Yes save DoNotShowReviewPopUp as 1; Yes also opens an external
 * link, and Later closes without saving anything. Every choice stops the animation loop, sends
 * OnReviewPopUpClosed to GameSceneManager and destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System.Collections;
using System.Collections.Generic;

public class ReviewPopUpScript : MonoBehaviour {

    public Sprite[] sprHero;

    public Image imgHero;

    public Text txtPopUpTitle;
    public Text txtPopUpMessage;
    public Text txtNoButton;
    public Text txtLaterButton;
    public Text txtYesButton;

    private LocalizedString localString;
    private GameObject goGameScene;
    private EF efManager;
    private CanvasGroup cgReviewPopUp;

    private bool bInitialized = false;
    /// <summary>
    /// True while HeroAnimationCR loops; each button clears it to end the loop.
    /// </summary>
    private bool bDoHeroAnimation;

    public bool Initialized
    {
        get { return bInitialized; }
        set { bInitialized = value; }
    }

    // Use this for initialization
    void Start () {
        if (!bInitialized)
            Initialize();
    }

    void Initialize()
    {
        StartCoroutine(InitializeCR());
        StartCoroutine(CheckInitializeFinished());
    }

    /// <summary>
    /// Waits one frame at a time until setup is done, then fades in over 0.5 seconds through the
    /// CanvasFadeIn on ReviewManager's parent.
    /// </summary>
    IEnumerator CheckInitializeFinished()
    {
        while (!Initialized)
        {
            yield return new WaitForSeconds(0f);
        }

        cgReviewPopUp.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(0.5f);
    }

    IEnumerator InitializeCR()
    {
        if (GameObject.Find("EFManager") != null)
        {
            efManager = GameObject.Find("EFManager").GetComponent<EF>();
            DontDestroyOnLoad(efManager);
        }
        else
        {
            GameObject efObj = new GameObject("EFManager");
            efManager = efObj.AddComponent<EF>();
            DontDestroyOnLoad(efManager);
        }
        if (GameObject.Find("LocalizedStringManager") != null)
        {
            localString = GameObject.Find("LocalizedStringManager").GetComponent<LocalizedString>();
            DontDestroyOnLoad(localString);
        }
        else
        {
            GameObject localStrObj = new GameObject("LocalizedStringManager");
            localString = localStrObj.AddComponent<LocalizedString>();
            DontDestroyOnLoad(localString);
        }
        
        // ReviewManager's parent holds the CanvasGroup for the fade, and GameSceneManager is the
        // object messaged on close.
        cgReviewPopUp = GameObject.Find("ReviewManager").transform.parent.GetComponent<CanvasGroup>();
        goGameScene = GameObject.Find("GameSceneManager");

        UpdateLocalizedString();

        bInitialized = true;

        // The hero animation starts only once the texts and fonts are set.
        StartCoroutine(HeroAnimationCR());

        yield return null;
    }

    IEnumerator HeroAnimationCR ()
    {
        // The guard keeps a second call from starting a parallel loop.
        if (bDoHeroAnimation)
            yield break;
        bDoHeroAnimation = true;

        int heroAnimationIdx = 0;
        float timePassedForHeroAnimation = 0f;

        while (bDoHeroAnimation)
        {
            yield return new WaitForSeconds(0f);

            timePassedForHeroAnimation += Time.deltaTime;
            // Frame time adds up each frame, and at 0.2 seconds or more the hero steps to the next
            // of four sprites (0, 1, 2, 3, then 0 again) and the timer restarts at zero, so
            // sprHero needs at least four entries.
            if (timePassedForHeroAnimation >= 0.2f)
            {
                heroAnimationIdx = (heroAnimationIdx == 3) ? 0 : (heroAnimationIdx + 1);
                imgHero.sprite = sprHero[heroAnimationIdx];
                timePassedForHeroAnimation = 0f;
            }
        }
    }

    void UpdateLocalizedString()
    {
        Font fontInUse = (localString.GetLangCode() == LocalizedString.LANG.JP) ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");

        txtPopUpTitle.font = fontInUse;
        txtPopUpMessage.font = fontInUse;
        txtNoButton.font = fontInUse;
        txtLaterButton.font = fontInUse;
        txtYesButton.font = fontInUse;

        txtPopUpTitle.text = localString.GetLocalizedStringInReviewPopUp("REVIEW_TITLE");
        txtPopUpMessage.text = localString.GetLocalizedStringInReviewPopUp("REVIEW_MSG");
        txtPopUpMessage.lineSpacing = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 1.1f : 1.1f;
        txtNoButton.text = localString.GetLocalizedStringInReviewPopUp("REVIEW_NO");
        // The No label gets wider line spacing in Japanese, 1.3 against 1.
        txtNoButton.lineSpacing = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 1.3f : 1f;
        txtLaterButton.text = localString.GetLocalizedStringInReviewPopUp("REVIEW_LATER");
        txtYesButton.text = localString.GetLocalizedStringInReviewPopUp("REVIEW_CONFIRM");
    }

    public void OnNoButtonClicked()
    {
        bDoHeroAnimation = false;

        efManager.PlayEffect(EF.Effect.Close);
        
        SecuredPlayerPrefs.SetInt("DoNotShowReviewPopUp", 1);
        SecuredPlayerPrefs.Save();

        DestroyReviewPopUp();
    }

    /// <summary>
    /// Later closes without writing DoNotShowReviewPopUp, so any earlier value is left as it was.
    /// </summary>
    public void OnLaterButtonClicked()
    {
        bDoHeroAnimation = false;

        efManager.PlayEffect(EF.Effect.Close);
        DestroyReviewPopUp();
    }

    public void OnYesButtonClicked()
    {
        bDoHeroAnimation = false;
        efManager.PlayEffect(EF.Effect.Select);
        
        // The flag is saved before the link opens and the pop-up is destroyed.
        SecuredPlayerPrefs.SetInt("DoNotShowReviewPopUp", 1);
        SecuredPlayerPrefs.Save();

        Application.OpenURL("https://play.google.com/store/apps/details?id=com.ixmelin.godongo");

        DestroyReviewPopUp();
    }

    /// <summary>
    /// GameSceneManager is messaged first, then the panel is found by its ReviewPopUpPanel name and
    /// destroyed.
    /// </summary>
    void DestroyReviewPopUp()
    {
        goGameScene.SendMessage("OnReviewPopUpClosed");
        Destroy(GameObject.Find("ReviewPopUpPanel"));
    }
}
