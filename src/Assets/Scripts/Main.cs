/*
 * Runs the main menu scene: a title screen and three mode menus (story, dungeon, time attack) that
 * the hero sprite walks between, plus pop-ups for rewards, shop, settings and exit. Start either
 * fades a logo first or goes straight to the Initialize coroutine, which finds or creates
 * persistent manager objects, reads saved progress from SecuredPlayerPrefs to unlock stage buttons
 * and modes, and picks the first menu from the StartMainSceneWith key. Buttons and swipes set
 * curScene, fromWhere, toWhere and isMoving; FixedUpdate then moves the hero each fixed tick and
 * calls OnMoveFinished, which swaps panels and starts the next leg of the walk. Update handles the
 * Android back key, moves queued in nextMove and raw touch swipes, all gated by bInitialized and
 * by stopDetectGesture, which pop-ups set while they are open. A rewarded-video gold event, a
 * character that slides in on the title screen, runs through several coroutines that each guard
 * themselves with a boolean flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using GSC;

/// <summary>
/// All scene state lives in fields; Update and FixedUpdate do nothing until Initialize sets
/// bInitialized, and the public callbacks rely on the references Initialize caches.
/// </summary>
public class Main : MonoBehaviour {
	#region Variables
	/// <summary>
	/// Selects Apple or Google artwork for the game service, achievement and leaderboard buttons;
	/// Initialize sets it to false before those sprites are chosen.
	/// </summary>
	private bool isiOS;

	/// <summary>
	/// Number of hero walk frames per cycle; FixedUpdate wraps charAnimationIdx at this value, so
	/// sprHero and sprHeroHB need at least this many entries.
	/// </summary>
	static public int MAX_CHAR_SPRITE = 4;
	/// <summary>
	/// Seconds the logo fade lasts in DoLogoAnimationCR; at 1 the colour drops from 255 to 0 in
	/// about one second.
	/// </summary>
	static public float playtime = 1f;

	public GameObject goLateRewardPopUpPanel;
	public GameObject goExitPopUpPanel;
	public GameObject goSponsorTitlePanel;

	private IAPurchaser iapPurchaser;
	public AdmobMainScript myAdmob;
    private ZENRATIAUnityAdsScript unityAdsManager;
    private LocalizedString localString;
	public Sprite sprMainTitleEN;
	public Sprite sprMainTitleKO;
	public Sprite sprMainTitleJP;
	public Sprite sprDungeonTitleEN;
	public Sprite sprDungeonTitleKO;
	public Sprite sprGameServiceGoogle;
	public Sprite sprGameServiceApple;
	public Sprite sprAchievementGoogle;
	public Sprite sprAchievementApple;
	public Sprite sprLeaderboardsGoogle;
	public Sprite sprLeaderboardsApple;
	public GameObject goGameServicePanel;
	public GameObject goTitleImage;
	/// <summary>
	/// Keeps MoveDownTitleImageCR to one run at a time; the coroutine clears it after its last
	/// step.
	/// </summary>
	private bool bDoTitleImageAnimation = false;
	private int titleImageAnimationStep;

	/// <summary>
	/// True while RewardGoblerAnimationCR loops; the pop-up No and Yes handlers clear it to end the
	/// loop, and a second start while it is true returns at once.
	/// </summary>
	private bool bDoRewardGoblerAnimation = false;
	public Image imgRewardGoblerAvailable;
	public Image imgRewardGoblerUnavailable;
	public GameObject goGoblerRewardEvent;
	public GameObject goGoblerRewardAvailablePanel;
	public GameObject goGoblerRewardUnavailablePanel;
    public GameObject goGoblerRewardAvailablePopUp;
    public GameObject goGoblerRewardUnavailablePopUp;
	public Image imgGobler;
    public GameObject goGoblerRewardGoldEffectPanel;

    private Utility util;

	private DateTime backButtonPressedTimeBefore;
	/// <summary>
	/// Mirrors the BetaHairBandPurchased preference; when set, the hero uses the sprHeroHB frames
	/// and the Admob hide calls in LoadScene and the exit flow are skipped.
	/// </summary>
	private bool		bHairBandPurchased = false;
	/// <summary>
	/// Set at the end of Initialize; Update and FixedUpdate return early until then, and Start only
	/// initialises while it is false.
	/// </summary>
	private bool		bInitialized = false;
	private CanvasGroup loadingPanel;

	public GameObject goLogo;

	private Vector2 startPos;
	private Vector2 curPos;
	/// <summary>
	/// True from a touch's Began phase until the first recognised swipe, so one drag triggers at
	/// most one move.
	/// </summary>
	private bool	bTouchBegan;

	/// <summary>
	/// Enables the per-tick animation and movement block in FixedUpdate.
	/// </summary>
	private bool	bRun = false;
	/// <summary>
	/// While true the hero turns to face the other way each time its walk cycle wraps; the movement
	/// code clears it during a walk and arrival sets it again.
	/// </summary>
	private bool	bLookAroundRun = false;

	/// <summary>
	/// Single-run guard for CheckUnityAdsInitializedAndCallGolberReward; clearing it from outside
	/// also ends that coroutine's cooldown wait.
	/// </summary>
	private bool bCheckGoblerRewardAvailable = false;

	/// <summary>
	/// Keeps RefreshRemainSecondsValueCR to one instance and ends its loop when the cooldown
	/// reaches zero.
	/// </summary>
	private bool bRefreshGoblerRewardRemainedValue = false;
	/// <summary>
	/// Shared by the appear and disappear slide coroutines so only one moves the event panel at a
	/// time; whichever starts second returns without doing anything.
	/// </summary>
	private bool isRewardGoblerMoving = false;
	/// <summary>
	/// True while the hero walks between menus; most button handlers return early while it is set,
	/// and swipes are stored in nextMove instead.
	/// </summary>
	private bool isMoving = false;
	/// <summary>
	/// Seconds since the last FixedUpdate tick that ran the animation block; it is the time step
	/// for each movement and is reset to zero at the end of every tick.
	/// </summary>
	private float	timePassedForCharAnimation = 0f;
	private float	timePassedForCharLookAround = 0f;
	private int		charAnimationIdx	= 0;
	private int 	goblerAnimationIdx	= 0;
	/// <summary>
	/// Loop condition of MainEffectRunCR; ShowTitlePanel sets it and HideTitlePanel clears it.
	/// </summary>
	private bool	bEffectRun = false;
	private float	timePassedForEffect = 0f;

	private Image		characterImage;
	public GameObject	goTitleTree;
	public Sprite[]		sprHero;
	public Sprite[]		sprHeroHB;
	public Sprite[]		sprGobler;
	public Sprite		sprUnlockedMenu;
	public Sprite		sprStarCleared;
	public Sprite		sprStarUncleared;
	public Sprite		sprBonusStageAvailable;
	public Sprite		sprBonusStageUnavailable;
	public Sprite		sprDotLineAvailable;
	public Sprite		sprDotLineUnAvailable;
	public Sprite		sprDifficultyEasy;
	public Sprite		sprDifficultyHard;
	public Sprite		sprDifficultyUnchosen;
	/// <summary>
	/// Which difficulty the story stage list shows; when true the save keys with the Easy suffix
	/// are read.
	/// </summary>
	private bool		isDifficultyEasy = true;
	public GameObject	goEasyButton;
	public GameObject	goHardButton;

	private Image		effectImage1;
	private Image		effectImage2;
	/// <summary>
	/// Current drift direction of effectImage1; MainEffectRunCR flips it at x = -640 and x = 640.
	/// </summary>
	private bool		bEffect1ToTheLeft = true;

	private CanvasGroup	titlePanel;
	private CanvasGroup	storyModePanel;
	private CanvasGroup	storyModeSelectPanel;
	private CanvasGroup	infiniteModePanel;
	private CanvasGroup	timeAttackModePanel;
	private	Text		recentScore;
	private Text		bestScore;

	/// <summary>
	/// Story stage buttons indexed by 0-based stage; the update loops fill indices 0 to 26 from
	/// scene objects named ChapterNLevelMButton.
	/// </summary>
	private	Button[]	chapterLevelButton;
	private Image[]		trophyImage;
	private Button		trophyBackButton;

	public enum WHERE {
		Left,
		Center,
		Right,
		Down,
		Up
	}
	/// <summary>
	/// fromWhere and toWhere describe the current leg of the hero's walk; FixedUpdate and
	/// OnMoveFinished branch on this pair together with curScene.
	/// </summary>
	private WHERE	fromWhere = WHERE.Center;
	private WHERE	toWhere = WHERE.Center;

	public enum CURRENTSCENE {
		Title,
		StoryModeMenu,
		InfiniteModeMenu,
		TimeAttackMenu
	}
	/// <summary>
	/// The menu the walk logic treats as current; it stays Title while the hero walks off the title
	/// screen and changes only when a Show...Menu method or GoTo... method sets it.
	/// </summary>
	private CURRENTSCENE	curScene;

	public enum DIRECTION {
		Left,
		Right,
		Down,
		Up,
		Undefined
	}
	/// <summary>
	/// Footstep counter advanced once per moving tick; it runs 1 to 10 and wraps, and the Move2
	/// sound plays when it reads 5, once every ten ticks.
	/// </summary>
	private int		heroStepCount	= 1;

	/// <summary>
	/// A direction requested while the hero was walking; Update performs it once isMoving is false
	/// and then resets it to Undefined.
	/// </summary>
	private DIRECTION	nextMove	= DIRECTION.Undefined;

	/// <summary>
	/// Canvas-local x and y of a spot the hero walks to or from; all values are assigned in
	/// Initialize, the edge ones from the canvas width.
	/// </summary>
	public struct STOPPOSITION {
		public float x;
		public float y;
	}
	private STOPPOSITION storyModePos;
	private STOPPOSITION titleMenuPos;
	private STOPPOSITION dungeonModePos;
	private STOPPOSITION dungeonTrophyMenuPos;
	private STOPPOSITION timeAttackModePos;
	private STOPPOSITION leftEndPos;
	private STOPPOSITION rightEndPos;
	private STOPPOSITION downEndPos;
	private STOPPOSITION upEndPos;

	/// <summary>
	/// Minimum swipe lengths, in raw screen pixels, before a drag counts as a vertical or
	/// horizontal gesture.
	/// </summary>
	private float minSwipeDistY = 20f;
	private float minSwipeDistX = 30f;

	private Button btnSMBack;
	private Button btnDMBack;
	private Button btnTAMBack;
	private Button btnSMGold;
	private Button btnDMGold;

	private Button btnSettings;
	private Button btnShop;

	/// <summary>
	/// Prevents a second MenuPanel from being instantiated; OnMenuClosed clears it.
	/// </summary>
	private bool isMenuPanelShowing;

	private BG bgManager;
	private EF efManager;

	/// <summary>
	/// When true, Update skips queued moves and touch handling while still answering the Android
	/// back key; pop-ups set it while open and clear it on close.
	/// </summary>
	private bool stopDetectGesture = false;

	private Text txtStoryModeButton;
	private Text txtDungeonModeButton;
	private Text txtTimeAttackModeButton;

	public Text txtStageSelect;
	#endregion


	#region SYSTEM
	/// <summary>
	/// Movement in FixedUpdate is computed per fixed step, so this 0.02 s step sets how many ticks
	/// each walk takes (about 25 for a 0.5 s leg).
	/// </summary>
	void Awake() {
		Time.fixedDeltaTime = 0.02f;
		QualitySettings.vSyncCount = 0;
	}

	/// <summary>
	/// An empty StartMainSceneWith means the scene was opened fresh, so the logo fade plays before
	/// Initialize; when another scene left a mode name there, the logo is hidden and initialisation
	/// starts at once.
	/// </summary>
	void Start() {
		if(!bInitialized) {
			if(SecuredPlayerPrefs.GetString("StartMainSceneWith", string.Empty).Length < 1){
				goLogo.transform.parent.gameObject.SetActive(true);
				StartCoroutine(DoLogoAnimationCR());
			} else {
				goLogo.transform.parent.gameObject.SetActive(false);
				StartCoroutine(Initialize());
			}
		}
	}

	/// <summary>
	/// Switches the story list to the easy save keys: persists the choice, swaps the button sprites
	/// and rebuilds stage buttons and stars through UpdateStageModePanel. The stage-select label is
	/// shown only when easy was already selected before the click.
	/// </summary>
	public void OnDifficultyEasyButtonClicked() {
		efManager.PlayEffect(EF.Effect.Select);

		if(isDifficultyEasy) {
			txtStageSelect.gameObject.SetActive(true);
			txtStageSelect.text = localString.GetLocalizedStringInMainScene("MAIN_SELECT_STAGE");
		} else {
			txtStageSelect.gameObject.SetActive(false);
		}
		goEasyButton.GetComponent<Image>().sprite = sprDifficultyEasy;
		goHardButton.GetComponent<Image>().sprite = sprDifficultyUnchosen;
		// Saved at once so Initialize restores the same difficulty the next time this scene loads.
		SecuredPlayerPrefs.SetInt("StoryDifficultyEasy", 1); SecuredPlayerPrefs.Save();
		isDifficultyEasy = true;

		// Must run after isDifficultyEasy is updated, since the rebuild reads it to choose the key
		// suffix and the difficulty label.
		UpdateStageModePanel();
	}

	/// <summary>
	/// Counterpart of OnDifficultyEasyButtonClicked for hard, whose save keys carry no Easy suffix.
	/// </summary>
	public void OnDifficultyHardButtonClicked() {
		efManager.PlayEffect(EF.Effect.Select);

		if(!isDifficultyEasy) {
			txtStageSelect.gameObject.SetActive(true);
			txtStageSelect.text = localString.GetLocalizedStringInMainScene("MAIN_SELECT_STAGE");
		} else {
			txtStageSelect.gameObject.SetActive(false);
		}
		goEasyButton.GetComponent<Image>().sprite = sprDifficultyUnchosen;
		goHardButton.GetComponent<Image>().sprite = sprDifficultyHard;
		SecuredPlayerPrefs.SetInt("StoryDifficultyEasy", 0); SecuredPlayerPrefs.Save();
		isDifficultyEasy = false;
		txtStageSelect.text = localString.GetLocalizedStringInMainScene ("MAIN_SELECT_STAGE");

		UpdateStageModePanel();
	}

    /// <summary>
    /// Rebuilds the story select panel for the current difficulty: difficulty label, stage buttons,
    /// stars and bonus stages. Initialize repeats the same steps inline, so a change to the key
    /// format or button layout has to be made in both places.
    /// </summary>
    private void UpdateStageModePanel() {

        // Japanese gets size 24 and full-width brackets around the difficulty name, other
        // languages size 30 with a leading dash, e.g. <size=30>- {easy name}</size>.
        storyModePanel.transform.FindChild("StoryModeSelectPanel").FindChild("DifficultyText").GetComponent<Text>().text =
            "<size=" + (localString.GetLangCode() == LocalizedString.LANG.JP ? 24 : 30).ToString() + ">" +
            (localString.GetLangCode() == LocalizedString.LANG.JP ? "（" : "- ") +
            localString.GetLocalizedStringInMainScene(isDifficultyEasy ? "MAIN_DIFFICULTY_EASY" : "MAIN_DIFFICULTY_HARD") +
            (localString.GetLangCode() == LocalizedString.LANG.JP ? "）" : string.Empty) +
            "</size>";

        // The templates serve only as sprite sources for cleared and locked buttons; Initialize
        // deactivates them, but their Image sprites can still be read here.
        GameObject clearedButtonTemplate = storyModeSelectPanel.transform.FindChild("ClearedLevelButtonTemplate").gameObject;
        GameObject unclearedButtonTemplate = storyModeSelectPanel.transform.FindChild("UnclearedLevelButtonTemplate").gameObject;

        // Highest 1-based stage with a stored best move count above zero; the loop keeps the
        // maximum, so uncleared stages below it do not lower it.
        int maxLevelCleared = 0;
        for (int i = 0; i < 27; i++) {
            // Key for index i is BestMovesC{chapter}L{level} with two-digit fields and ten levels
            // per chapter, e.g. i = 13 gives BestMovesC02L04, with Easy appended on easy
            // difficulty.
            if (SecuredPlayerPrefs.GetInt("BestMovesC" + ((i / 10) + 1).ToString("D2") + "L" + ((i % 10) + 1).ToString("D2") + (isDifficultyEasy ? "Easy" : string.Empty), 0) > 0) {
                //cleared
                if (i + 1 > maxLevelCleared) {
                    maxLevelCleared = i + 1;
                }
            }
        }


        // Unlocks every stage up to one past the highest cleared: if maxLevelCleared is 4, indices
        // 0 to 4 (stages 1 to 5) get a number and are enabled, and the rest are blank and
        // disabled. With nothing cleared only stage 1 is open.
        for (int i = 0; i < 27; i++) {
            // Scene object names are not zero-padded, so i = 26 looks up Chapter3Level7Button.
            chapterLevelButton[i] = GameObject.Find("Chapter" + ((i / 10) + 1).ToString() + "Level" + ((i % 10) + 1).ToString() + "Button").GetComponent<Button>();

            if (i <= maxLevelCleared) {
                chapterLevelButton[i].transform.FindChild("StageButtonText").GetComponent<Text>().text = (i + 1).ToString();
                chapterLevelButton[i].GetComponent<Image>().sprite = clearedButtonTemplate.GetComponent<Image>().sprite;
                chapterLevelButton[i].enabled = true;
                // Every child except two is treated as a dot line named DotImage1, DotImage2 and
                // so on; adding another child to a stage button makes this loop look for a
                // DotImage that does not exist.
                for (int j = 0; j < chapterLevelButton[i].transform.childCount - 2; j++) {
                    chapterLevelButton[i].transform.FindChild("DotImage" + (j + 1).ToString()).GetComponent<Image>().sprite = sprDotLineAvailable;
                }
            } else {
                chapterLevelButton[i].transform.FindChild("StageButtonText").GetComponent<Text>().text = string.Empty;
                chapterLevelButton[i].GetComponent<Image>().sprite = unclearedButtonTemplate.GetComponent<Image>().sprite;
                chapterLevelButton[i].enabled = false;
                for (int j = 0; j < chapterLevelButton[i].transform.childCount - 2; j++) {
                    chapterLevelButton[i].transform.FindChild("DotImage" + (j + 1).ToString()).GetComponent<Image>().sprite = sprDotLineUnAvailable;
                }
            }

            // Star count saved for this stage and difficulty; 0 hides all three stars, otherwise
            // all three show and the first starBonusGot of them use the cleared sprite, e.g. 2
            // gives two cleared and one uncleared.
            int starBonusGot = SecuredPlayerPrefs.GetInt("Stage" + (i + 1).ToString() + "BonusGot" + (isDifficultyEasy ? "Easy" : string.Empty), 0);

            // All stars are reset to uncleared first so a drop in count after switching difficulty
            // is shown correctly.
            chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star1").GetComponent<Image>().sprite = sprStarUncleared;
            chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star2").GetComponent<Image>().sprite = sprStarUncleared;
            chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star3").GetComponent<Image>().sprite = sprStarUncleared;
            if (starBonusGot == 0) {
                chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star1").gameObject.SetActive(false);
                chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star2").gameObject.SetActive(false);
                chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star3").gameObject.SetActive(false);
            } else {
                chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star1").gameObject.SetActive(true);
                chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star2").gameObject.SetActive(true);
                chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star3").gameObject.SetActive(true);
                if (starBonusGot > 0) {
                    chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star1").GetComponent<Image>().sprite = sprStarCleared;
                }
                if (starBonusGot > 1) {
                    chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star2").GetComponent<Image>().sprite = sprStarCleared;
                }
                if (starBonusGot > 2) {
                    chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star3").GetComponent<Image>().sprite = sprStarCleared;
                }
            }
        }

        // Bonus stage i unlocks once maxLevelCleared reaches 5 × i, e.g. 12 cleared unlocks BS1
        // and BS2 while BS3 waits for 15.
        for (int i = 1; i <= 5; i++) {
            if (maxLevelCleared < i * 5) {
                GameObject.Find("BS" + i.ToString() + "Button").GetComponent<Image>().sprite = sprBonusStageUnavailable;
                GameObject.Find("BS" + i.ToString() + "Button").transform.FindChild("DotImage1").GetComponent<Image>().sprite = sprDotLineUnAvailable;
                GameObject.Find("BS" + i.ToString() + "Button").transform.FindChild("DotImage2").GetComponent<Image>().sprite = sprDotLineUnAvailable;
                GameObject.Find("BS" + i.ToString() + "Button").GetComponent<Button>().enabled = false;
            } else {
                GameObject.Find("BS" + i.ToString() + "Button").GetComponent<Image>().sprite = sprBonusStageAvailable;
                GameObject.Find("BS" + i.ToString() + "Button").transform.FindChild("DotImage1").GetComponent<Image>().sprite = sprDotLineAvailable;
                GameObject.Find("BS" + i.ToString() + "Button").transform.FindChild("DotImage2").GetComponent<Image>().sprite = sprDotLineAvailable;
                GameObject.Find("BS" + i.ToString() + "Button").GetComponent<Button>().enabled = true;
            }
        }

        // Both button groups fade in over one second after the rebuild.
        storyModePanel.transform.FindChild("StoryModeSelectPanel").FindChild("ChapterLevelButtons").GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(1f);
        storyModePanel.transform.FindChild("StoryModeSelectPanel").FindChild("BonusStageButtons").GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(1f);
    }

	/// <summary>
	/// Fades the logo to black rather than to transparent: alpha stays 1 while the RGB channels
	/// fall from 255 at 255 / playtime per second, then the logo's parent is hidden and Initialize
	/// starts.
	/// </summary>
	private IEnumerator DoLogoAnimationCR() {
		float col = 255f;

		do {
			yield return new WaitForEndOfFrame();
			// The loop resumes once per frame, so Time.deltaTime here is the frame time and the
			// fade length does not depend on frame rate.
			col -= Time.deltaTime * 255f / playtime;
			goLogo.GetComponent<Image>().color = new Color(col / 255f, col / 255f, col / 255f, 1f);
		} while(col > 0);

		goLogo.transform.parent.gameObject.SetActive(false);

		StartCoroutine(Initialize());
	}

	/// <summary>
	/// One-time scene setup in order: persistent managers, saved-setting defaults, cached UI
	/// references, story buttons, stop positions and button layout, then the first menu, music,
	/// texts, game service login and any pending ad reward. It yields only at the end, so all of it
	/// completes within one frame.
	/// </summary>
	private IEnumerator Initialize() {
		loadingPanel = GameObject.Find("LoadingPanel").GetComponent<CanvasGroup>();
		isiOS = false;

		// Each manager is looked up by name and created if missing, then marked DontDestroyOnLoad
		// so it survives later scene loads and is found by name again when this scene reloads.
		if(GameObject.Find("BGManager") != null) {
			bgManager = GameObject.Find("BGManager").GetComponent<BG>();
			DontDestroyOnLoad(bgManager);
		} else {
			GameObject go = new GameObject("BGManager");
			bgManager = go.AddComponent<BG>();
			DontDestroyOnLoad(bgManager);
		}

		if(GameObject.Find("EFManager") != null) {
			efManager = GameObject.Find("EFManager").GetComponent<EF>();
			DontDestroyOnLoad(efManager);
		} else {
			GameObject go = new GameObject("EFManager");
			efManager = go.AddComponent<EF>();
			DontDestroyOnLoad(efManager);
		}

		if(GameObject.Find("LocalizedStringManager") != null) {
			localString = GameObject.Find("LocalizedStringManager").GetComponent<LocalizedString>();
			DontDestroyOnLoad(localString);
		} else {
			GameObject go = new GameObject("LocalizedStringManager");
            localString = go.AddComponent<LocalizedString>();
            DontDestroyOnLoad(localString);
		}

        // Unlike the other managers, an UnityAdsManager that already exists is used as it is and
        // not passed to DontDestroyOnLoad here.
        if (GameObject.Find("UnityAdsManager") != null) {
            unityAdsManager = GameObject.Find("UnityAdsManager").GetComponent<ZENRATIAUnityAdsScript>();
        } else {
            GameObject go = new GameObject("UnityAdsManager");
            unityAdsManager = go.AddComponent<ZENRATIAUnityAdsScript>();
            DontDestroyOnLoad(unityAdsManager);
        }

        if (GameObject.Find("IAPManager") != null) {
            iapPurchaser = GameObject.Find("IAPManager").GetComponent<IAPurchaser>();
            DontDestroyOnLoad(iapPurchaser);
        } else {
            GameObject go = new GameObject("IAPManager");
            iapPurchaser = go.AddComponent<IAPurchaser>();
            DontDestroyOnLoad(iapPurchaser);
        }

		// The preference is stored as an int; only the value 1 counts as purchased.
		bHairBandPurchased = (SecuredPlayerPrefs.GetInt("BetaHairBandPurchased", 0) == 1) ? true : false;

		// First-run language comes from the device's system language: Korean gives KO, Japanese
		// gives JP, anything else EN. A saved choice is left as it is.
		if(SecuredPlayerPrefs.GetString("Language", string.Empty).Length < 1) {
			if(Application.systemLanguage.ToString().Equals("Korean")) {
				SecuredPlayerPrefs.SetString("Language", "KO"); SecuredPlayerPrefs.Save();
			} else
			if(Application.systemLanguage.ToString().Equals("Japanese")) {
				SecuredPlayerPrefs.SetString("Language", "JP"); SecuredPlayerPrefs.Save();
			} else {
				SecuredPlayerPrefs.SetString("Language", "EN"); SecuredPlayerPrefs.Save();
			}
		}

		// UtilManager has to exist in the scene already; unlike the managers above it is not
		// created when missing.
		util = GameObject.Find("UtilManager").GetComponent<Utility>();

		characterImage 	= GameObject.Find("HeroImage").GetComponent<Image>();

		txtStoryModeButton = GameObject.Find("StoryModeButton").transform.FindChild("Text").GetComponent<Text>();
		txtDungeonModeButton = GameObject.Find("InfiniteModeButton").transform.FindChild("Text").GetComponent<Text>();
		txtTimeAttackModeButton = GameObject.Find("TimeAttackButton").transform.FindChild("Text").GetComponent<Text>();

		// Locked mode buttons keep their scene look; unlocking swaps in sprUnlockedMenu, hides the
		// lock image and shows the arrow.
		if(SecuredPlayerPrefs.GetInt("InfiniteModeOpened", 0) == 1) {
			GameObject.Find("InfiniteModeButton").GetComponent<Image>().sprite = sprUnlockedMenu;
			GameObject.Find("InfiniteModeButton").transform.FindChild("LockedImage").gameObject.SetActive(false);
			GameObject.Find("InfiniteModeButton").transform.FindChild("ArrowImage").gameObject.SetActive(true);
		}

		if(SecuredPlayerPrefs.GetInt("TimeAttackModeOpened", 0) == 1) {
			GameObject.Find("TimeAttackButton").GetComponent<Image>().sprite = sprUnlockedMenu;
			GameObject.Find("TimeAttackButton").transform.FindChild("LockedImage").gameObject.SetActive(false);
			GameObject.Find("TimeAttackButton").transform.FindChild("ArrowImage").gameObject.SetActive(true);
		}

		//TitlePanel
		effectImage1 = GameObject.Find("EffectImage1").GetComponent<Image>();
		// Starts each effect image's own fade loop; MainEffectRunCR separately drifts their
		// positions.
		effectImage1.GetComponent<FadeInFadeOut>().RunFadeInFadeOutScript();
		effectImage2 = GameObject.Find("EffectImage2").GetComponent<Image>();
		effectImage2.GetComponent<FadeInFadeOut>().RunFadeInFadeOutScript();

		// These panel references are used by every Show and Hide method, so Initialize must have
		// run before any menu switch.
		titlePanel			= GameObject.Find("TitlePanel").GetComponent<CanvasGroup>();
		storyModePanel 		= GameObject.Find("StoryModePanel").GetComponent<CanvasGroup>();
		infiniteModePanel 	= GameObject.Find("InfiniteModePanel").GetComponent<CanvasGroup>();
		timeAttackModePanel = GameObject.Find("TimeAttackModePanel").GetComponent<CanvasGroup>();
		recentScore = timeAttackModePanel.transform.FindChild("RecentScoreBG").FindChild("RecentScore").GetComponent<Text>();
		bestScore = timeAttackModePanel.transform.FindChild("BestScoreBG").FindChild("BestScore").GetComponent<Text>();

		//StoryModePanel

		storyModeSelectPanel = storyModePanel.transform.FindChild("StoryModeSelectPanel").GetComponent<CanvasGroup>();

        GameObject clearedButtonTemplate = storyModeSelectPanel.transform.FindChild("ClearedLevelButtonTemplate").gameObject;
        GameObject unclearedButtonTemplate = storyModeSelectPanel.transform.FindChild("UnclearedLevelButtonTemplate").gameObject;

        chapterLevelButton = new Button[30];

		// A player with no first-stage clear on either difficulty is put on easy.
		if (SecuredPlayerPrefs.GetInt ("BestMovesC01L01", 0) == 0 && SecuredPlayerPrefs.GetInt ("BestMovesC01L01Easy", 0) == 0) {
			SecuredPlayerPrefs.SetInt ("StoryDifficultyEasy", 1);
			SecuredPlayerPrefs.Save ();
		}

		// Restores the saved difficulty and writes it back, which turns any stored value other
		// than 0 into 1.
		if(SecuredPlayerPrefs.GetInt("StoryDifficultyEasy", 0) == 0) {
			isDifficultyEasy = false;
			goEasyButton.GetComponent<Image>().sprite = sprDifficultyUnchosen;
			goHardButton.GetComponent<Image>().sprite = sprDifficultyHard;
			SecuredPlayerPrefs.SetInt("StoryDifficultyEasy", 0); SecuredPlayerPrefs.Save();
		} else {
			isDifficultyEasy = true;
			goEasyButton.GetComponent<Image>().sprite = sprDifficultyEasy;
			goHardButton.GetComponent<Image>().sprite = sprDifficultyUnchosen;
			SecuredPlayerPrefs.SetInt("StoryDifficultyEasy", 1); SecuredPlayerPrefs.Save();
		}

        // Same unlock computation as UpdateStageModePanel; see there for the key format and a
        // worked example.
        int maxLevelCleared = 0;
        for (int i = 0; i < 27; i++) {
            if (SecuredPlayerPrefs.GetInt("BestMovesC" + ((i / 10) + 1).ToString("D2") + "L" + ((i % 10) + 1).ToString("D2") + (isDifficultyEasy ? "Easy" : string.Empty), 0) > 0) {
                //cleared
                if (i + 1 > maxLevelCleared) {
                    maxLevelCleared = i + 1;
                }
            }
        }


        for (int i = 0; i < 27; i++) {
			chapterLevelButton[i] = GameObject.Find("Chapter" + ((i / 10) + 1).ToString() + "Level" + ((i % 10) + 1).ToString() + "Button").GetComponent<Button>();

			if(i <= maxLevelCleared) {
                chapterLevelButton[i].transform.FindChild("StageButtonText").GetComponent<Text>().text = (i + 1).ToString();
				chapterLevelButton[i].GetComponent<Image>().sprite = clearedButtonTemplate.GetComponent<Image>().sprite;
				chapterLevelButton[i].enabled = true;
                for (int j = 0; j < chapterLevelButton[i].transform.childCount - 2; j++) {
                    chapterLevelButton[i].transform.FindChild("DotImage" + (j + 1).ToString()).GetComponent<Image>().sprite = sprDotLineAvailable;
                }
            } else {
                chapterLevelButton[i].transform.FindChild("StageButtonText").GetComponent<Text>().text = string.Empty;
                chapterLevelButton[i].GetComponent<Image>().sprite = unclearedButtonTemplate.GetComponent<Image>().sprite;
                chapterLevelButton[i].enabled = false;
                for (int j = 0; j < chapterLevelButton[i].transform.childCount - 2; j++) {
                    chapterLevelButton[i].transform.FindChild("DotImage" + (j + 1).ToString()).GetComponent<Image>().sprite = sprDotLineUnAvailable;
                }
            }

            int starBonusGot = SecuredPlayerPrefs.GetInt("Stage" + (i + 1).ToString() + "BonusGot" + (isDifficultyEasy ? "Easy" : string.Empty), 0);

            chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star1").GetComponent<Image>().sprite = sprStarUncleared;
            chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star2").GetComponent<Image>().sprite = sprStarUncleared;
            chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star3").GetComponent<Image>().sprite = sprStarUncleared;
            if (starBonusGot == 0) {
                chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star1").gameObject.SetActive(false);
                chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star2").gameObject.SetActive(false);
                chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star3").gameObject.SetActive(false);
            } else {
                chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star1").gameObject.SetActive(true);
                chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star2").gameObject.SetActive(true);
                chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star3").gameObject.SetActive(true);
                if (starBonusGot > 0) {
                    chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star1").GetComponent<Image>().sprite = sprStarCleared;
                }
                if (starBonusGot > 1) {
                    chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star2").GetComponent<Image>().sprite = sprStarCleared;
                }
                if (starBonusGot > 2) {
                    chapterLevelButton[i].transform.FindChild("StarPointPanel").FindChild("Star3").GetComponent<Image>().sprite = sprStarCleared;
                }
            }
		}

        for(int i = 1; i <= 5; i++) {
            if (maxLevelCleared < i * 5) {
                GameObject.Find("BS" + i.ToString() + "Button").GetComponent<Image>().sprite = sprBonusStageUnavailable;
                GameObject.Find("BS" + i.ToString() + "Button").transform.FindChild("DotImage1").GetComponent<Image>().sprite = sprDotLineUnAvailable;
                GameObject.Find("BS" + i.ToString() + "Button").transform.FindChild("DotImage2").GetComponent<Image>().sprite = sprDotLineUnAvailable;
                GameObject.Find("BS" + i.ToString() + "Button").GetComponent<Button>().enabled = false;
            } else {
                GameObject.Find("BS" + i.ToString() + "Button").GetComponent<Image>().sprite = sprBonusStageAvailable;
                GameObject.Find("BS" + i.ToString() + "Button").transform.FindChild("DotImage1").GetComponent<Image>().sprite = sprDotLineAvailable;
                GameObject.Find("BS" + i.ToString() + "Button").transform.FindChild("DotImage2").GetComponent<Image>().sprite = sprDotLineAvailable;
                GameObject.Find("BS" + i.ToString() + "Button").GetComponent<Button>().enabled = true;
            }
        }

        // Deactivated only after every stage button has copied its sprite from them.
        clearedButtonTemplate.gameObject.SetActive(false);
        unclearedButtonTemplate.gameObject.SetActive(false);

        #region stop positions
        // Hero stop points for the title screen and each mode menu, in canvas-local units.
        storyModePos.x = 78f; storyModePos.y = -371f;
		titleMenuPos.x = -9f; titleMenuPos.y = -432f;
		dungeonModePos.x = 18f; dungeonModePos.y = -40f;
		timeAttackModePos.x = 34f; timeAttackModePos.y = 521f;

		// Canvas width sets the edge positions and button layout; e.g. a 720-wide canvas gives
		// leftEndPos.x = -425 and rightEndPos.x = 425, 65 units beyond each edge.
		float scaledWidth = GameObject.Find("Canvas").GetComponent<RectTransform>().rect.width;

		downEndPos.x 	= -9f; downEndPos.y	  = -705f;
		upEndPos.x 		= -9f; upEndPos.y	  = 705f;
		leftEndPos.x 	= scaledWidth / 2f * -1f - 65f; leftEndPos.y 	= -432f;
		rightEndPos.x 	= scaledWidth / 2f *  1f + 65f; rightEndPos.y 	= -432f;
		#endregion

		// From 19:00 to 06:59 local time the title background is replaced with the night image
		// loaded from Resources.
		if(System.DateTime.Now.Hour < 7 || System.DateTime.Now.Hour >= 19) {
			titlePanel.transform.FindChild("BGImage").GetComponent<Image>().sprite = Resources.Load<Sprite>("TitleBG/background_title_1280_1280_night");
		}

		//Buttons position
		btnSMBack = GameObject.Find("StoryModeBackButton").GetComponent<Button>();
		btnDMBack = GameObject.Find("InfiniteModeBackButton").GetComponent<Button>();
		btnTAMBack = GameObject.Find("TimeAttackModeBackButton").GetComponent<Button>();
		// Back buttons sit 60 units in from the canvas's left edge at y 580, e.g. x = -300 on a
		// 720-wide canvas.
		btnSMBack.transform.localPosition  = new Vector3(-1f * scaledWidth / 2f + 60f, 580f, 0 );
		btnDMBack.transform.localPosition  = new Vector3(-1f * scaledWidth / 2f + 60f, 580f, 0 );
		btnTAMBack.transform.localPosition = new Vector3(-1f * scaledWidth / 2f + 60f, 580f, 0 );

		btnSMGold = GameObject.Find("StoryModeGoldButton").GetComponent<Button>();
		btnDMGold = GameObject.Find("InfiniteModeGoldButton").GetComponent<Button>();
		// Gold counters sit 155 units in from the right edge and start with the total from
		// Utility.
		btnSMGold.transform.localPosition  = new Vector3(scaledWidth / 2f - 155f, 580f, 0 );
		btnDMGold.transform.localPosition  = new Vector3(scaledWidth / 2f - 155f, 580f, 0 );
		btnSMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
		btnDMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();

        btnSettings = GameObject.Find("Canvas").transform.FindChild("SettingsButton").GetComponent<Button>();
        btnShop = GameObject.Find("Canvas").transform.FindChild("ShopButton").GetComponent<Button>();
        // Settings and shop buttons sit near the bottom right, 70 and 160 units in from the right
        // edge.
        btnSettings.transform.localPosition = new Vector3(scaledWidth / 2f - 70f, -570f, 0);
        btnShop.transform.localPosition = new Vector3(scaledWidth / 2f - 160f, -570f, 0);

		// A stored dungeon room of A1, or none at all since A1 is the default, hides the Continue
		// button.
		if(SecuredPlayerPrefs.GetString("InfiniteRoomName", "A1").Equals("A1")) {
			infiniteModePanel.transform.FindChild("ContinueButton").gameObject.SetActive(false);
		}

		// Set before the first menu is chosen so FixedUpdate and Update start working from this
		// frame on.
		bInitialized = true;

		
		// Gestures start enabled; the review pop-up below may block them again straight away.
		SetStopDetectGesture(false);

		// Routes to the menu of the mode the player came from: empty plays the title drop-in;
		// STORY, DUNGEON or TIMEATTACK show that menu and place the hero directly on its stop
		// point, since isMoving is false and no walk runs.
		if(SecuredPlayerPrefs.GetString("StartMainSceneWith", string.Empty).Length < 1) {
			ShowTitleMenu(WHERE.Center, WHERE.Center, true);
		} else if(SecuredPlayerPrefs.GetString("StartMainSceneWith", string.Empty).Equals("STORY")) {
			ShowStoryModeMenu(WHERE.Right, WHERE.Center);
			characterImage.transform.localPosition = new Vector3(storyModePos.x, storyModePos.y, 0f);
		} else if(SecuredPlayerPrefs.GetString("StartMainSceneWith", string.Empty).Equals("DUNGEON")) {
			ShowInfiniteModeMenu(WHERE.Left, WHERE.Center);
			characterImage.transform.localPosition = new Vector3(dungeonModePos.x, dungeonModePos.y, 0f);

			// A pending review request from the dungeon is consumed once; the pop-up is shown only
			// if the player has not opted out, and gestures stay blocked while it is open.
			if(SecuredPlayerPrefs.GetInt("ReviewPopUpDungeon", 0) == 1) {
				SecuredPlayerPrefs.SetInt("ReviewPopUpDungeon", 0); SecuredPlayerPrefs.Save();
				if(SecuredPlayerPrefs.GetInt("DoNotShowReviewPopUp", 0) == 0) {
					SetStopDetectGesture(true);
					StartCoroutine(CallReviewPopUpCR(0f));
				}
			}
		} else if(SecuredPlayerPrefs.GetString("StartMainSceneWith", string.Empty).Equals("TIMEATTACK")) {
			ShowTimeAttackModeMenu(WHERE.Up, WHERE.Center);
			characterImage.transform.localPosition = new Vector3(timeAttackModePos.x, timeAttackModePos.y, 0f);
		}
		// Cleared so the next fresh start of this scene shows the logo and the title.
		SecuredPlayerPrefs.SetString("StartMainSceneWith", string.Empty); SecuredPlayerPrefs.Save();

		// Starts the idle animation; the hero looks around until a walk begins.
		bLookAroundRun = true;
		bRun 	= true;

		// PlayBGM waits for the BG manager to finish its own setup before playing.
		StartCoroutine(PlayBGM(BG.BGM.Main));

		// Runs after every panel reference is cached, since it writes fonts and texts into all of
		// them.
		UpdateLocalizedString();

		//GameService Panel Setting
		goGameServicePanel.transform.FindChild("NotLoggedInPanel").FindChild("GameServiceButton").GetComponent<Image>().sprite = isiOS ? sprGameServiceApple : sprGameServiceGoogle;
		// Both game service buttons share one spot near the top right; only one of their panels is
		// active at a time.
		goGameServicePanel.transform.FindChild("LoggedInPanel").FindChild("AchievementButton").GetComponent<Image>().sprite = isiOS ? sprAchievementApple : sprAchievementGoogle;
		timeAttackModePanel.transform.FindChild("LeaderboardButton").GetComponent<Image>().sprite = isiOS ? sprLeaderboardsApple : sprLeaderboardsGoogle;
		goGameServicePanel.transform.FindChild("NotLoggedInPanel").FindChild("GameServiceButton").GetComponent<Button>().transform.localPosition = new Vector3(scaledWidth / 2f - 70f, 588f, 0);
		goGameServicePanel.transform.FindChild("LoggedInPanel").FindChild("AchievementButton").GetComponent<Button>().transform.localPosition = new Vector3(scaledWidth / 2f - 70f, 588f, 0);
		goGameServicePanel.transform.FindChild("NotLoggedInPanel").gameObject.SetActive(true);
		goGameServicePanel.transform.FindChild("LoggedInPanel").gameObject.SetActive(false);
		// If the player cancelled a login before, the not-logged-in panel stays and no sign-in is
		// attempted automatically.
		if(SecuredPlayerPrefs.GetInt("GCGPGSLoginCanceled", 0) == 1) {
			ProcessGameServiceNotLoggedIn();
		} else {
			GameServiceClass.Instance.Authenticate();
		}

		// One-time gift of one scroll and one portal, guarded by the FreeScrollAndPortal flag so
		// it is granted once per save.
		if(SecuredPlayerPrefs.GetInt("FreeScrollAndPortal", 0) == 0) {
			SecuredPlayerPrefs.SetInt("ScrollCount", 1);
			SecuredPlayerPrefs.SetInt("PortalCount", 1);
			SecuredPlayerPrefs.SetInt("FreeScrollAndPortal", 1);
			SecuredPlayerPrefs.Save();
		}

		// Pays out an ad reward still recorded in prefs when this scene starts.
		StartCoroutine(CheckShowAdsStatusAndGiveRewardCR());

		yield return null;
	}

	/// <summary>
	/// A status other than Undefined together with a positive ShowAdsReward means an ad reward is
	/// still recorded; the gold is added here, doubled for TIMEATTACK_DOUBLE_GOLD (150 becomes
	/// 300), shown in the late reward pop-up, and both keys are reset so it cannot be paid twice.
	/// </summary>
	private IEnumerator CheckShowAdsStatusAndGiveRewardCR() {
		if(SecuredPlayerPrefs.GetInt("ShowAdsStatus", 0) != (int)ZENRATIAUnityAdsScript.VIDEOADS_CALLSTATUS.Undefined && SecuredPlayerPrefs.GetInt("ShowAdsReward", 0) > 0) {
			SetStopDetectGesture(true);

            if (SecuredPlayerPrefs.GetInt("ShowAdsStatus", 0) == (int)ZENRATIAUnityAdsScript.VIDEOADS_CALLSTATUS.TIMEATTACK_DOUBLE_GOLD) {
                goLateRewardPopUpPanel.transform.FindChild("RewardGoldValue").GetComponent<Text>().text = (SecuredPlayerPrefs.GetInt("ShowAdsReward", 0) * 2).ToString();
            } else {
                goLateRewardPopUpPanel.transform.FindChild("RewardGoldValue").GetComponent<Text>().text = (SecuredPlayerPrefs.GetInt("ShowAdsReward", 0)).ToString();
            }
			goLateRewardPopUpPanel.SetActive(true);
			// The multiplier is the same one used for the pop-up text above, so the shown and
			// credited amounts match.
			util.SetGold(util.GetGold() + SecuredPlayerPrefs.GetInt("ShowAdsReward", 0) * (SecuredPlayerPrefs.GetInt("ShowAdsStatus", 0) == (int)ZENRATIAUnityAdsScript.VIDEOADS_CALLSTATUS.TIMEATTACK_DOUBLE_GOLD ? 2 : 1));
			SecuredPlayerPrefs.SetInt("ShowAdsStatus", (int)ZENRATIAUnityAdsScript.VIDEOADS_CALLSTATUS.Undefined);
			SecuredPlayerPrefs.SetInt("ShowAdsReward", 0);
			SecuredPlayerPrefs.Save();
        
        }

		yield return null;
	}

	/// <summary>
	/// Closing the late reward pop-up re-enables gestures and refreshes both gold counters with the
	/// credited total.
	/// </summary>
	public void OnLateRewardPopUpClosed() {
		efManager.PlayEffect(EF.Effect.GetItem2);
		SetStopDetectGesture(false);
		goLateRewardPopUpPanel.SetActive(false);
		UpdateGoldCurrentHave();
    }

	/// <summary>
	/// Instantiates the prefab, waits one frame and any extra delay, then parents it to the Canvas
	/// with worldPositionStays false so its local layout is kept; the rename removes Unity's
	/// (Clone) suffix so the back-key handler can find it by name.
	/// </summary>
	private IEnumerator CallReviewPopUpCR(float waitTime = 0f) {
		GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/ReviewPopUpPanel").gameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
		yield return new WaitForEndOfFrame();

		if(waitTime > 0f) {
			yield return new WaitForSeconds(waitTime);
		}

		go.transform.SetParent(GameObject.Find("Canvas").transform, false);
		go.name = "ReviewPopUpPanel";
	}

	/// <summary>
	/// Gestures stay blocked when the menu panel is still open beneath the review pop-up.
	/// </summary>
	public void OnReviewPopUpClosed() {
		
		if(GameObject.Find("MenuPanel") != null && GameObject.Find("MenuPanel").gameObject.activeSelf) {

		} else {
			SetStopDetectGesture(false);
		}
	}
	#endregion


	#region GameService
	public void ShowAchievementLog(string logStr) {
	}

	/// <summary>
	/// Keeps the logged-in and not-logged-in panels mutually exclusive.
	/// </summary>
	public void ProcessGameServiceLoggedIn() {
		goGameServicePanel.transform.FindChild("NotLoggedInPanel").gameObject.SetActive(false);
		goGameServicePanel.transform.FindChild("LoggedInPanel").gameObject.SetActive(true);
	}

	public void ProcessGameServiceNotLoggedIn() {
		goGameServicePanel.transform.FindChild("NotLoggedInPanel").gameObject.SetActive(true);
		goGameServicePanel.transform.FindChild("LoggedInPanel").gameObject.SetActive(false);
	}

	/// <summary>
	/// Ignores taps while a login is already complete or still in progress.
	/// </summary>
	public void OnGameServiceLoginButtonClicked() {
		if(GameServiceClass.Instance.IsAuthenticated() || GameServiceClass.Instance.IsAuthenticating()) {
			return;
		}

		GameServiceClass.Instance.Authenticate();
	}

	public void OnGameServiceAchievementButtonClicked() {
		GameServiceClass.Instance.ShowAchievementUI();
	}

	public void OnGameServiceLeaderboardsButtonClicked() {
		GameServiceClass.Instance.ShowLeaderboardsUI("LEADERBOARD_ID_PLACEHOLDER");
	}
	#endregion


	#region Common pop-up and beta feedback
	/// <summary>
	/// Only one CommonPopUpPanel may exist: if one is found the coroutine ends without creating
	/// another. The new pop-up blocks gestures, and OnUndefinedCommonPopUpClosed re-enables them.
	/// </summary>
	private IEnumerator CallUndefinedCommonPopUp(string msg) {
		if(GameObject.Find("CommonPopUpPanel") != null) {
			yield return null;
			yield break;
		}

		GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/CommonPopUpPanel").gameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
		yield return new WaitForEndOfFrame();

		// Parented after a frame and renamed so the single-instance check and the back-key handler
		// can find it.
		go.transform.SetParent(GameObject.Find("Canvas").transform, false);
		go.name = "CommonPopUpPanel";
		SetStopDetectGesture(true);
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetCaller(CommonPopUpScript.POPUPCALLER.Undefined);
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetPopUpMessageText(msg, TextAnchor.MiddleCenter);
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetOKButtonText(localString.GetLocalizedStringInCommon("COMMON_OK"));
	}

	public void OnUndefinedCommonPopUpClosed() {
		SetStopDetectGesture(false);
	}

	/// <summary>
	/// Marks the player as a beta tester in prefs, then opens the feedback page in the external
	/// browser.
	/// </summary>
	public void OnBetaFeedbackButtonClicked() {
		SecuredPlayerPrefs.SetInt("BetaTester", 1); SecuredPlayerPrefs.Save();
		Application.OpenURL("https://feedback.example/beta-survey");
	}
	#endregion

	#region Localized texts (i18n)
	public void OnLanguageSettingChanged() {
		UpdateLocalizedString();
	}

	/// <summary>
	/// Reapplies the font and text of every label in this scene for the current language; Japanese
	/// uses the J font and every other language the KE font. It needs the references cached in
	/// Initialize and is rerun when the language changes.
	/// </summary>
	private void UpdateLocalizedString() {
		Font ft = localString.GetLangCode() == LocalizedString.LANG.JP ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");

		txtStoryModeButton.font = ft;
		txtDungeonModeButton.font = ft;
		txtTimeAttackModeButton.font = ft;
		storyModePanel.transform.FindChild("StoryModeSelectPanel").FindChild("SelectTitleText").GetComponent<Text>().font = ft;
		storyModePanel.transform.FindChild("StoryModeSelectPanel").FindChild("DifficultyText").GetComponent<Text>().font = ft;
		infiniteModePanel.transform.FindChild("ContinueButton").FindChild("Text").GetComponent<Text>().font = ft;
		infiniteModePanel.transform.FindChild("StartNewButton").FindChild("Text").GetComponent<Text>().font = ft;
		infiniteModePanel.transform.FindChild("TrophyMenuButton").FindChild("Text").GetComponent<Text>().font = ft;
		timeAttackModePanel.transform.FindChild("StartNewButton").FindChild("Text").GetComponent<Text>().font = ft;
		infiniteModePanel.transform.FindChild("DungeonGateTitle").GetComponent<Text>().font = ft;
		timeAttackModePanel.transform.FindChild("TimeAttackTitleBG").FindChild("Text1").GetComponent<Text>().font = ft;
		timeAttackModePanel.transform.FindChild("TimeAttackTitleBG").FindChild("Text2").GetComponent<Text>().font = ft;
		timeAttackModePanel.transform.FindChild("TimeAttackTitleBG").FindChild("Text3").GetComponent<Text>().font = ft;
		timeAttackModePanel.transform.FindChild("RecentScoreBG").FindChild("Text").GetComponent<Text>().font = ft;
		timeAttackModePanel.transform.FindChild("BestScoreBG").FindChild("Text").GetComponent<Text>().font = ft;
		goGoblerRewardAvailablePopUp.transform.FindChild("PopUpMessage").GetComponent<Text>().font = ft;
		// Japanese text gets wider line spacing, 1.3 instead of 1.1.
		goGoblerRewardAvailablePopUp.transform.FindChild("PopUpMessage").GetComponent<Text>().lineSpacing = localString.GetLangCode() == LocalizedString.LANG.JP ? 1.3f : 1.1f;
		goGoblerRewardAvailablePopUp.transform.FindChild("NoButton").FindChild("Text").GetComponent<Text>().font = ft;
		goGoblerRewardAvailablePopUp.transform.FindChild("YesButton").FindChild("Text").GetComponent<Text>().font = ft;
		goGoblerRewardUnavailablePopUp.transform.FindChild("PopUpMessage").GetComponent<Text>().font = ft;
		goGoblerRewardUnavailablePopUp.transform.FindChild("PopUpMessage").GetComponent<Text>().lineSpacing = localString.GetLangCode() == LocalizedString.LANG.JP ? 1.3f : 1.1f;
		goGoblerRewardUnavailablePopUp.transform.FindChild("NoButton").FindChild("Text").GetComponent<Text>().font = ft;
		goGoblerRewardUnavailablePanel.transform.FindChild("RemainSecondsValue").GetComponent<Text>().font = ft;
		goExitPopUpPanel.transform.FindChild("PopUpMessage").GetComponent<Text>().font = ft;
		goExitPopUpPanel.transform.FindChild("YesButton").FindChild("Text").GetComponent<Text>().font = ft;
		goExitPopUpPanel.transform.FindChild("NoButton").FindChild("Text").GetComponent<Text>().font = ft;
		goSponsorTitlePanel.transform.FindChild("SponsorMessage").GetComponent<Text>().font = ft;
		goLateRewardPopUpPanel.transform.FindChild("PopUpMessage").GetComponent<Text>().font = ft;
		goLateRewardPopUpPanel.transform.FindChild("OKButton").FindChild("Text").GetComponent<Text>().font = ft;
		goEasyButton.transform.FindChild("Label").GetComponent<Text>().font = ft;
		goHardButton.transform.FindChild("Label").GetComponent<Text>().font = ft;

		txtStoryModeButton.text = localString.GetLocalizedStringInMainScene("MAIN_STORY_BUTTON");
		txtDungeonModeButton.text = localString.GetLocalizedStringInMainScene("MAIN_DUNGEON_BUTTON");
		txtTimeAttackModeButton.text = localString.GetLocalizedStringInMainScene("MAIN_TIMEATTACK_BUTTON");
		storyModePanel.transform.FindChild("StoryModeSelectPanel").FindChild("SelectTitleText").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_STORY_TITLE");
		// Same difficulty label markup as in UpdateStageModePanel, so the label follows a language
		// change too.
		storyModePanel.transform.FindChild("StoryModeSelectPanel").FindChild("DifficultyText").GetComponent<Text>().text =
		    "<size=" + (localString.GetLangCode() == LocalizedString.LANG.JP ? 24 : 30).ToString() + ">" +
		        (localString.GetLangCode() == LocalizedString.LANG.JP ? "（" : "- ") +
			    localString.GetLocalizedStringInMainScene(isDifficultyEasy ? "MAIN_DIFFICULTY_EASY" : "MAIN_DIFFICULTY_HARD") +
		        (localString.GetLangCode() == LocalizedString.LANG.JP ? "）" : string.Empty) +
		    "</size>";
		infiniteModePanel.transform.FindChild("ContinueButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_DUNGEON_CONTINUE");
		infiniteModePanel.transform.FindChild("StartNewButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_DUNGEON_RESTART");
		infiniteModePanel.transform.FindChild("TrophyMenuButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_DUNGEON_GEMS");
		timeAttackModePanel.transform.FindChild("StartNewButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_TIMEATTACK_TRY");

		// Title artwork: KO and EN have their own sprites and any other language uses the Japanese
		// one; SetNativeSize resizes the image to the new sprite.
		goTitleImage.GetComponent<Image>().sprite = localString.GetLangCode() == LocalizedString.LANG.KO ? sprMainTitleKO : (localString.GetLangCode() == LocalizedString.LANG.EN ? sprMainTitleEN : sprMainTitleJP);
		goTitleImage.GetComponent<Image>().SetNativeSize();
		infiniteModePanel.transform.FindChild("DungeonGateTitle").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_DUNGEON_BUTTON");
		timeAttackModePanel.transform.FindChild("TimeAttackTitleBG").FindChild("Text1").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_TIMEATTACK_BUTTON") + " !";
		timeAttackModePanel.transform.FindChild("TimeAttackTitleBG").FindChild("Text2").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_TIMEATTACK_GOBLINS");
		timeAttackModePanel.transform.FindChild("TimeAttackTitleBG").FindChild("Text3").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_TIMEATTACK_SECRET");
		timeAttackModePanel.transform.FindChild("RecentScoreBG").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_TIMEATTACK_RECENT");
		timeAttackModePanel.transform.FindChild("BestScoreBG").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_TIMEATTACK_BEST");
		goGoblerRewardAvailablePopUp.transform.FindChild("PopUpMessage").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_REWARD_AVAILABLE");
		goGoblerRewardAvailablePopUp.transform.FindChild("NoButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_REWARD_NO");
		goGoblerRewardAvailablePopUp.transform.FindChild("YesButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_REWARD_YES");
		goGoblerRewardUnavailablePopUp.transform.FindChild("NoButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInCommon("COMMON_OK");
		goExitPopUpPanel.transform.FindChild("PopUpMessage").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_EXITPOPUP_MSG");
		goExitPopUpPanel.transform.FindChild("YesButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_EXITPOPUP_YES");
		goExitPopUpPanel.transform.FindChild("NoButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_EXITPOPUP_NO");
		goSponsorTitlePanel.transform.FindChild("SponsorMessage").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_EXITPOPUP_SPONSOR");
		goLateRewardPopUpPanel.transform.FindChild("PopUpMessage").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_VIDEO_ADS_LATE_REWARD");

		goLateRewardPopUpPanel.transform.FindChild("OKButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInCommon("COMMON_OK");
		// Difficulty button labels use size 30 for Japanese, 36 for Korean and 28 otherwise.
		goEasyButton.transform.FindChild("Label").GetComponent<Text>().text = "<size=" + (localString.GetLangCode() == LocalizedString.LANG.JP ? 30 : (localString.GetLangCode() == LocalizedString.LANG.KO ? 36 : 28)).ToString() + ">" + localString.GetLocalizedStringInMainScene("MAIN_DIFFICULTY_EASY") + "</size>";
		goHardButton.transform.FindChild("Label").GetComponent<Text>().text = "<size=" + (localString.GetLangCode() == LocalizedString.LANG.JP ? 30 : (localString.GetLangCode() == LocalizedString.LANG.KO ? 36 : 28)).ToString() + ">" + localString.GetLocalizedStringInMainScene("MAIN_DIFFICULTY_HARD") + "</size>";
		txtStageSelect.font = ft;
		txtStageSelect.text = localString.GetLocalizedStringInMainScene("MAIN_SELECT_STAGE");

		btnShop.transform.FindChild("Text").GetComponent<Text>().font = ft;
		btnSettings.transform.FindChild("Text").GetComponent<Text>().font = ft;

		btnShop.transform.FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInShopPopUp("SHOP_TITLE");
		btnSettings.transform.FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_BUTTON");
	}
	#endregion

	#region Gobler (reward)
	/// <summary>
	/// Waits until the reward event may appear, then shows it. It returns at once if already
	/// running, and stops without showing anything for a player with no first-stage clear.
	/// Otherwise it polls once a second for Unity Ads to be initialised and ready, then for the
	/// reward cooldown to reach zero.
	/// </summary>
	private IEnumerator CheckUnityAdsInitializedAndCallGolberReward() {
        if (bCheckGoblerRewardAvailable) {
            yield break;
        }

        bCheckGoblerRewardAvailable = true;

		if(SecuredPlayerPrefs.GetInt("BestMovesC01L01", 0) == 0 && SecuredPlayerPrefs.GetInt("BestMovesC01L01Easy", 0) == 0) {
			yield break;
		}

		while(!unityAdsManager.isInitialized) {
			yield return new WaitForSeconds(1f);
		}

        while (!unityAdsManager.IsReady()) {
            yield return new WaitForSeconds(1f);
        }

		// Each polling second has a one-in-five chance of ending the wait early; the event then
		// appears in its unavailable state with a countdown. Clearing bCheckGoblerRewardAvailable
		// from outside also ends the wait.
		while(util.GetRemainSecondsCanGetGoblerReward() > 0 && bCheckGoblerRewardAvailable) {
			yield return new WaitForSeconds(1f);
			if(UnityEngine.Random.Range(0, 5) == 0) {
				bCheckGoblerRewardAvailable = false;
			}
		}

		// The flag is cleared only after the event is shown, so a call made in between still
		// returns at the guard.
		ShowGoblerRewardEventPanel();
		bCheckGoblerRewardAvailable = false;
	}

	/// <summary>
	/// Resets the event to start at the right edge with its default rotation, no pop-up open and
	/// the gold effect hidden, picks the available or countdown panel from the current cooldown,
	/// then slides it in.
	/// </summary>
	private void ShowGoblerRewardEventPanel() {
		goGoblerRewardGoldEffectPanel.SetActive(false);
		goGoblerRewardEvent.SetActive(true);
		goGoblerRewardEvent.transform.FindChild("GoblerImage").transform.localEulerAngles = new Vector3(0f, 0f, 0f);
		// Starts at rightEndPos.x, off-screen, so MakeGoblerRewardAppearCR can slide it into view.
		goGoblerRewardEvent.transform.localPosition 	= new Vector3(rightEndPos.x, -357f, 0f);
		HideGoblerRewardPopUpPanel();
		if(util.GetRemainSecondsCanGetGoblerReward() > 0) {
			goGoblerRewardAvailablePanel.SetActive(false);
			goGoblerRewardUnavailablePanel.SetActive(true);
			StartCoroutine(RefreshRemainSecondsValueCR());
		} else {
			goGoblerRewardAvailablePanel.SetActive(true);
			goGoblerRewardUnavailablePanel.SetActive(false);
		}

		StartCoroutine(MakeGoblerRewardAppearCR());
	}

	/// <summary>
	/// Waits one second, then slides the event left 5 units every 0.02 s until x is at most 277.75;
	/// starting from 425 on a 720-wide canvas that is 30 steps, about 0.6 s.
	/// </summary>
	private IEnumerator MakeGoblerRewardAppearCR() {
		if(isRewardGoblerMoving) {
			yield break;
		}
		isRewardGoblerMoving = true;

		yield return new WaitForSeconds(1f);

		while(goGoblerRewardEvent.transform.localPosition.x > 277.75f) {
			goGoblerRewardEvent.transform.localPosition = new Vector3(goGoblerRewardEvent.transform.localPosition.x - 5, -357f, 0f);
			yield return new WaitForSeconds(0.02f);
		}

		isRewardGoblerMoving = false;
	}

	/// <summary>
	/// Slides the event right 5 units every 0.02 s until it passes rightEndPos.x, then deactivates
	/// it.
	/// </summary>
	private IEnumerator MakeGoblerRewardDisappearCR() {
		if(isRewardGoblerMoving) {
			yield break;
		}
		isRewardGoblerMoving = true;

		while(goGoblerRewardEvent.transform.localPosition.x <= rightEndPos.x) {
			goGoblerRewardEvent.transform.localPosition = new Vector3(goGoblerRewardEvent.transform.localPosition.x + 5, -357f, 0f);
			yield return new WaitForSeconds(0.02f);
		}

		isRewardGoblerMoving = false;

		goGoblerRewardEvent.SetActive(false);
	}

	/// <summary>
	/// Updates the countdown once a second: above 60 seconds it shows whole minutes (150 shows 2
	/// with the minute suffix), otherwise seconds; at zero it swaps to the available panel and
	/// stops.
	/// </summary>
	private IEnumerator RefreshRemainSecondsValueCR() {
		if(bRefreshGoblerRewardRemainedValue) {
			yield break;
		}
		bRefreshGoblerRewardRemainedValue = true;

		while(bRefreshGoblerRewardRemainedValue) {
			int remainedSec = util.GetRemainSecondsCanGetGoblerReward();
			if(remainedSec == 0) {
				bRefreshGoblerRewardRemainedValue = false;
				goGoblerRewardUnavailablePanel.SetActive(false);
				goGoblerRewardAvailablePanel.SetActive(true);
			} else if(remainedSec > 60) {
				remainedSec /= 60;
				goGoblerRewardUnavailablePanel.transform.FindChild("RemainSecondsValue").GetComponent<Text>().text = remainedSec.ToString() + localString.GetLocalizedStringInMainScene("MAIN_REWARD_TIMEREMAIN_MIN");
			} else {
				goGoblerRewardUnavailablePanel.transform.FindChild("RemainSecondsValue").GetComponent<Text>().text = remainedSec.ToString() + localString.GetLocalizedStringInMainScene("MAIN_REWARD_TIMEREMAIN_SEC");
			}

			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Closes every reward panel and pop-up, mirrors the character image on y and slides the event
	/// away.
	/// </summary>
	private void HideGoblerRewardEventPanel() {
		goGoblerRewardAvailablePanel.SetActive(false);
		goGoblerRewardUnavailablePanel.SetActive(false);
        goGoblerRewardAvailablePopUp.SetActive(false);
        goGoblerRewardUnavailablePopUp.SetActive(false);
		goGoblerRewardEvent.transform.FindChild("GoblerImage").transform.localEulerAngles = new Vector3(0f, 180f, 0f);
		StartCoroutine(MakeGoblerRewardDisappearCR());
	}

    /// <summary>
    /// Picks the pop-up from the current cooldown and starts the matching character animation; the
    /// unavailable pop-up's message is set here rather than in UpdateLocalizedString.
    /// </summary>
    private void ShowGoblerRewardPopUpPanel() {
        if (util.GetRemainSecondsCanGetGoblerReward() > 0) {
            goGoblerRewardUnavailablePopUp.SetActive(true);
            goGoblerRewardAvailablePopUp.SetActive(false);
            goGoblerRewardUnavailablePopUp.transform.FindChild("PopUpMessage").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_REWARD_UNAVAILABLE");
            StartCoroutine(RewardGoblerAnimationCR(false));
        } else {
            goGoblerRewardUnavailablePopUp.SetActive(false);
            goGoblerRewardAvailablePopUp.SetActive(true);
            StartCoroutine(RewardGoblerAnimationCR(true));
        }
    }

	private void HideGoblerRewardPopUpPanel() {
        goGoblerRewardUnavailablePopUp.SetActive(false);
        goGoblerRewardAvailablePopUp.SetActive(false);
	}

    /// <summary>
    /// Cycles sprGobler frames 0, 1, 2 every 0.2 s on the chosen pop-up's image until
    /// bDoRewardGoblerAnimation is cleared.
    /// </summary>
    private IEnumerator RewardGoblerAnimationCR(bool bAvailableGobler) {
        if (bDoRewardGoblerAnimation) {
            yield break;
        }

        bDoRewardGoblerAnimation = true;

        int rewardGoblerAnimationIdx = 0;
        float timePassedForAnimation = 0f;
        while (bDoRewardGoblerAnimation) {
            // Waiting zero seconds resumes on the next frame, so Time.deltaTime accumulates real
            // frame time.
            yield return new WaitForSeconds(0f);
            timePassedForAnimation += Time.deltaTime;
            if (timePassedForAnimation >= 0.2f) {
                rewardGoblerAnimationIdx = (rewardGoblerAnimationIdx == 2) ? 0 : rewardGoblerAnimationIdx + 1;
                if (bAvailableGobler) {
                    imgRewardGoblerAvailable.sprite = sprGobler[rewardGoblerAnimationIdx];
                } else {
                    imgRewardGoblerUnavailable.sprite = sprGobler[rewardGoblerAnimationIdx];
                }
                timePassedForAnimation = 0f;
            }
        }
    }

	/// <summary>
	/// Ignored while the hero walks; otherwise gestures are blocked until the pop-up is dismissed.
	/// </summary>
	public void OnGoblerRewardButtonClicked() {
		if(isMoving) {
			return;
		}

		SetStopDetectGesture(true);
		efManager.PlayEffect(EF.Effect.Select);

        ShowGoblerRewardPopUpPanel();
	}

	/// <summary>
	/// Stops the animation loop, closes the pop-up, re-enables gestures and slides the event away.
	/// </summary>
	public void OnGoblerRewardPopUpNoClicked() {
		bDoRewardGoblerAnimation = false;
		efManager.PlayEffect(EF.Effect.Close);
		HideGoblerRewardPopUpPanel();
		SetStopDetectGesture(false);
		HideGoblerRewardEventPanel();
	}

	/// <summary>
	/// Saves the claim time first; the 200 gold is added in OnMainGoldShowRewardVideoFinished, and
	/// gestures stay blocked until then.
	/// </summary>
	public void OnGoblerRewardPopUpYesClicked() {
		SecuredPlayerPrefs.SetString("LastTimeGotGoblerReward", System.DateTime.Now.ToString());
		SecuredPlayerPrefs.Save();
		bDoRewardGoblerAnimation = false;

        HideGoblerRewardPopUpPanel();
        unityAdsManager.RefreshGameSceneObject();
        unityAdsManager.ShowAdsButtonClicked(ZENRATIAUnityAdsScript.VIDEOADS_CALLSTATUS.MAIN_GOLD, 200);
    }

    /// <summary>
    /// Adds the fixed 200 gold, clears the stored ad status and reward so
    /// CheckShowAdsStatusAndGiveRewardCR does not pay it again on a later load, plays the floating
    /// gold effect, refreshes both counters and removes the event.
    /// </summary>
    public void OnMainGoldShowRewardVideoFinished() {
        util.SetGold(util.GetGold() + 200);
        SecuredPlayerPrefs.SetInt("ShowAdsStatus", (int)ZENRATIAUnityAdsScript.VIDEOADS_CALLSTATUS.Undefined);
        SecuredPlayerPrefs.SetInt("ShowAdsReward", 0);
        SecuredPlayerPrefs.Save();

        goGoblerRewardGoldEffectPanel.SetActive(true);
        goGoblerRewardGoldEffectPanel.transform.FindChild("RewardsGoldValue").GetComponent<Text>().text = (200).ToString();
        goGoblerRewardGoldEffectPanel.GetComponent<CGMoveUpAndFadeOut>().RunFadeInScript();
        btnSMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
        btnDMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
        HideGoblerRewardEventPanel();
        SetStopDetectGesture(false);
    }
	#endregion


	#region Stuffs for Testing with Beta Testers
	private IEnumerator CallTestingExpiredPopUp() {
		if(GameObject.Find("CommonPopUpPanel") != null) {
			yield return null;
			yield break;
		}

		GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/CommonPopUpPanel").gameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
		yield return new WaitForEndOfFrame();

		go.transform.SetParent(GameObject.Find("Canvas").transform, false);
		go.name = "CommonPopUpPanel";
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetCaller(CommonPopUpScript.POPUPCALLER.BetaTestingExpired);
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetPopUpMessageText("테스트에 참여해 주셔서 감사합니다!\n더 재미있는 정식 버전으로 찾아 뵐 수 있도록, 소중한 의견을 남겨주세요!", TextAnchor.MiddleLeft);
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetOKButtonText("베타 의견 남기기");
	}

	public void OnTestingExpiredPopUpClosed() {
		efManager.PlayEffect(EF.Effect.Close);

		SecuredPlayerPrefs.SetInt("BetaTester", 1); SecuredPlayerPrefs.Save();
		Application.OpenURL("https://feedback.example/beta-survey");

		Application.Quit();
	}
	#endregion

	
	#region Gold
	/// <summary>
	/// Each mode menu has its own gold counter; both are set from Utility's current total.
	/// </summary>
	public void UpdateGoldCurrentHave() {
		btnSMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
		btnDMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
	}
	#endregion

	/// <summary>
	/// Checks every frame until the BG manager reports itself initialised, then plays the track.
	/// </summary>
	private IEnumerator PlayBGM(BG.BGM bgm = BG.BGM.Main) {
		while(!bgManager.bInitialized) {
			yield return new WaitForSeconds(0f);
		}

		bgManager.PlayBGM(bgm);
	}

	#region Touch events
	/// <summary>
	/// Title button: starts the walk off the left side, which OnMoveFinished turns into the story
	/// menu. Ignored while walking.
	/// </summary>
	public void OnStoryModeButtonClicked() {
		if(isMoving) {
			return;
		}

		efManager.PlayEffect(EF.Effect.Select);

		if(!isMoving) {
			GoToStoryMode();
		} else {
			if(toWhere == WHERE.Center) {
				nextMove = DIRECTION.Left;
			}
		}
	}

	/// <summary>
	/// Title button: starts the walk off the right side toward the dungeon menu, or the locked
	/// pop-up if that mode is not opened.
	/// </summary>
	public void OnInfiniteModeButtonClicked() {
		if(isMoving) {
			return;
		}

		efManager.PlayEffect(EF.Effect.Select);

		if(!isMoving) {
			GoInfinteMode();
		} else {
			if(toWhere == WHERE.Center) {
				nextMove = DIRECTION.Right;
			}
		}
	}

	/// <summary>
	/// Title button: starts the walk down toward the time attack menu, or the locked pop-up if that
	/// mode is not opened.
	/// </summary>
	public void OnTimeAttackModeButtonClicked() {
		if(isMoving) {
			return;
		}

		efManager.PlayEffect(EF.Effect.Select);
		
		if(!isMoving) {
			GoTimeAttackMode();
		} else {
			if(toWhere == WHERE.Center) {
				nextMove = DIRECTION.Down;
			}
		}
	}

	/// <summary>
	/// buttonNum is the 1-based stage number and chapters hold ten levels, e.g. 23 saves Chapter 3,
	/// Level 3, and 10 saves Chapter 1, Level 10. Gestures stay blocked while the StoryMode scene
	/// loads.
	/// </summary>
	public void OnChapterLevelButtonClicked(int buttonNum) {
		if(isMoving) {
			return;
		}

		SetStopDetectGesture(true);
		efManager.PlayEffect(EF.Effect.Select);
		SecuredPlayerPrefs.SetInt("Chapter", ((buttonNum - 1) / 10) + 1);
		SecuredPlayerPrefs.SetInt("Level", buttonNum - (((buttonNum - 1) / 10) * 10));
		SecuredPlayerPrefs.Save();
		LoadStoryMode();
	}

	/// <summary>
	/// Bonus stages are saved as Chapter 0; for buttons 1 to 5 the level formula leaves buttonNum
	/// unchanged, so BS3 saves Level 3.
	/// </summary>
	public void OnBonusStageButtonClicked(int buttonNum) {
		if(isMoving) {
			return;
		}

		SetStopDetectGesture(true);
		efManager.PlayEffect(EF.Effect.Select);
		SecuredPlayerPrefs.SetInt("Chapter", 0);
		SecuredPlayerPrefs.SetInt("Level", buttonNum - (((buttonNum - 1) / 10) * 10));
		SecuredPlayerPrefs.Save();
		LoadStoryMode();
	}

	/// <summary>
	/// InfiniteStart 1 continues the saved run and 2 starts a new one; the value is saved before
	/// the InfiniteMode scene loads.
	/// </summary>
	public void OnInfiniteModeContinueButtonClicked() {
		if(isMoving) {
			return;
		}



		SetStopDetectGesture(true);
		efManager.PlayEffect(EF.Effect.Select);
		SecuredPlayerPrefs.SetInt("InfiniteStart", 1); SecuredPlayerPrefs.Save();
		LoadInfiniteMode();
	}

	public void OnInfiniteModeStartNewButtonClicked() {
		if(isMoving) {
			return;
		}



		SetStopDetectGesture(true);
		efManager.PlayEffect(EF.Effect.Select);
		SecuredPlayerPrefs.SetInt("InfiniteStart", 2); SecuredPlayerPrefs.Save();
		LoadInfiniteMode();
	}

	public void OnTimeAttackModeTryButtonClicked() {
		if(isMoving) {
			return;
		}



		SetStopDetectGesture(true);
		efManager.PlayEffect(EF.Effect.Select);
		LoadTimeAttackMode();
	}

	/// <summary>
	/// Refused while walking, while a menu panel is open, or while a reward pop-up is showing. The
	/// loading panel covers the screen until CallMenuPanel has the menu ready.
	/// </summary>
	public void OnSettingsButtonClicked() {
		if(isMoving) {
			return;
		}

		if(isMenuPanelShowing) {
			return;
		}

        if (goGoblerRewardEvent.activeSelf) {
            if (goGoblerRewardAvailablePopUp.activeSelf || goGoblerRewardUnavailablePopUp.activeSelf) {
                return;
            }
        }

		SetStopDetectGesture(true);
		isMenuPanelShowing = true;
		efManager.PlayEffect(EF.Effect.Select);
		loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();
		StartCoroutine(CallMenuPanel("SETTINGS"));
	}

    /// <summary>
    /// Refused while walking or while a reward pop-up is showing; gestures stay blocked until
    /// OnShopPopUpClosed.
    /// </summary>
    public void OnCallShopButtonClicked() {
        if (isMoving) {
            return;
        }

        if (goGoblerRewardEvent.activeSelf) {
            if (goGoblerRewardAvailablePopUp.activeSelf || goGoblerRewardUnavailablePopUp.activeSelf) {
                return;
            }
        }

        SetStopDetectGesture(true);
        efManager.PlayEffect(EF.Effect.Select);
        StartCoroutine(CallShopPopUp());
    }

    /// <summary>
    /// Same instantiate, wait one frame, parent and rename sequence as the other pop-ups.
    /// </summary>
    private IEnumerator CallShopPopUp() {
        GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/ShopPopUpPanel").gameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
        yield return new WaitForEndOfFrame();

        go.transform.SetParent(GameObject.Find("Canvas").transform, false);
        go.name = "ShopPopUpPanel";
        go.transform.FindChild("ShopManager").GetComponent<ShopPopUpScript>().DoShineAnimation(1);
    }

    /// <summary>
    /// Gestures come back only when neither a revival pop-up nor the menu panel is still open; gold
    /// counters and mode button texts are refreshed on every close.
    /// </summary>
    public void OnShopPopUpClosed() {
        if (GameObject.Find("RevivalPopUpPanel") == null && GameObject.Find("MenuPanel") == null) {
            SetStopDetectGesture(false);
        }
        btnSMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
        btnDMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();

		txtStoryModeButton.text = localString.GetLocalizedStringInMainScene("MAIN_STORY_BUTTON");
		txtDungeonModeButton.text = localString.GetLocalizedStringInMainScene("MAIN_DUNGEON_BUTTON");
		txtTimeAttackModeButton.text = localString.GetLocalizedStringInMainScene("MAIN_TIMEATTACK_BUTTON");
		storyModePanel.transform.FindChild("StoryModeSelectPanel").FindChild("SelectTitleText").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_STORY_TITLE");
    }

    public void OnShopPopUpBuyScrollSuccess() {
        btnSMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
        btnDMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
    }

	/// <summary>
	/// Rereads the purchase flag from prefs, then hides and destroys all Admob ads.
	/// </summary>
	public void OnShopPopUpBuyHairBandSuccess() {
		bHairBandPurchased = (SecuredPlayerPrefs.GetInt("BetaHairBandPurchased", 0) == 1) ? true : false;
		myAdmob.HideAndDestroyAll();
	}

    public void OnShopPopUpBuyPortalSuccess() {
        btnSMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
        btnDMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
    }

    public void OnShopPopUpBuyGoldPack1Success() {
        btnSMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
        btnDMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
    }

    public void OnShopPopUpBuyGoldPack2Success() {
        btnSMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
        btnDMGold.transform.FindChild("GoldCurrentHave").GetComponent<Text>().text = util.GetGold().ToString();
    }

	/// <summary>
	/// Loads the dungeon scene after one second; unlike LoadInfiniteMode it shows no loading panel.
	/// </summary>
	public void OnPortalPopUpYesClicked() {
		StartCoroutine(LoadScene("InfiniteMode", 1f));
	}

	/// <summary>
	/// Builds the menu: instantiate, wait a frame, parent to the Canvas, wait for MenuScript to
	/// initialise, bind the scene, and for any panel other than SETTINGS also wait until the
	/// binding is reported, before showing the panel and removing the loading cover.
	/// </summary>
	private IEnumerator CallMenuPanel(string defaultPanelName = "SETTINGS") {
		GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/MenuPanel").gameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
		yield return new WaitForEndOfFrame();

		go.transform.SetParent(GameObject.Find("Canvas").transform, false);
		go.name = "MenuPanel";

		MenuScript ms = go.transform.FindChild("MenuManager").GetComponent<MenuScript>();
		while(!ms.Initialized) {
			yield return new WaitForSeconds(0f);
		}
		ms.BindGameScene();

        if (!defaultPanelName.Equals("SETTINGS")) {
            while (!ms.IsGameSceneBinded) {
                yield return new WaitForSeconds(0f);
            }
        }

		ms.ShowMenuPanel(defaultPanelName);
		loadingPanel.GetComponent<LoadingScript>().StopLoadingPanelImmediate();
	}

	/// <summary>
	/// Destroys the menu and applies the ShowRewardGobbler setting: 0 ends any pending reward check
	/// and removes the event, otherwise a new check starts when the event is not on screen.
	/// </summary>
	public void OnMenuClosed() {
		GameObject go = GameObject.Find("MenuPanel");
		Destroy(go);
		isMenuPanelShowing = false;

        if (SecuredPlayerPrefs.GetInt("ShowRewardGobbler", 1) == 0) {
            bCheckGoblerRewardAvailable = false;
            SetStopDetectGesture(false);
            HideGoblerRewardEventPanel();
        } else if (!goGoblerRewardEvent.activeSelf) {
            StartCoroutine(CheckUnityAdsInitializedAndCallGolberReward());
        }

		txtStoryModeButton.text = localString.GetLocalizedStringInMainScene("MAIN_STORY_BUTTON");
		txtDungeonModeButton.text = localString.GetLocalizedStringInMainScene("MAIN_DUNGEON_BUTTON");
		txtTimeAttackModeButton.text = localString.GetLocalizedStringInMainScene("MAIN_TIMEATTACK_BUTTON");
		storyModePanel.transform.FindChild("StoryModeSelectPanel").FindChild("SelectTitleText").GetComponent<Text>().text = localString.GetLocalizedStringInMainScene("MAIN_STORY_TITLE");
	}

	/// <summary>
	/// Opens the menu directly on the TROPHY panel with the same walk and open-menu guards as
	/// settings.
	/// </summary>
	public void OnTrophyButtonClicked() {
		if(isMoving) {
			return;
		}

		if(isMenuPanelShowing) {
			return;
		}

		isMenuPanelShowing = true;

		efManager.PlayEffect(EF.Effect.Select);
		loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();
		StartCoroutine(CallMenuPanel("TROPHY"));
	}

	/// <summary>
	/// Shows the title with the hero snapped to the title stop and no walk, from whichever mode
	/// menu is open.
	/// </summary>
	public void OnMenuBackButtonClicked() {
		if(isMoving) {
			return;
		}

		efManager.PlayEffect(EF.Effect.Close);
		ShowTitleMenu(WHERE.Center, WHERE.Center);
		isMoving = false;
	}

	/// <summary>
	/// Same single-instance guard and setup as the other common pop-ups; the message names the
	/// locked dungeon or time attack mode.
	/// </summary>
	private IEnumerator CallModeLockedPopUp(bool bInfiniteDungeon = true) {
		if(GameObject.Find("CommonPopUpPanel") != null) {
			yield return null;
			yield break;
		}

		GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/CommonPopUpPanel").gameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
		yield return new WaitForEndOfFrame();

		go.transform.SetParent(GameObject.Find("Canvas").transform, false);
		go.name = "CommonPopUpPanel";
		SetStopDetectGesture(true);
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetCaller(CommonPopUpScript.POPUPCALLER.Main_ModeLocked);
		if(bInfiniteDungeon) {
			go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetPopUpMessageText(localString.GetLocalizedStringInMainScene("MAIN_MODE_DUNGEON_LOCKED"), TextAnchor.MiddleLeft);
		} else {
			go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetPopUpMessageText(localString.GetLocalizedStringInMainScene("MAIN_MODE_TIMEATTACK_LOCKED"), TextAnchor.MiddleLeft);
		}
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetOKButtonText(localString.GetLocalizedStringInCommon("COMMON_OK"));
	}

	/// <summary>
	/// Closing the locked-mode pop-up re-enables gestures and sends the hero on toward the story
	/// menu.
	/// </summary>
	public void OnModeLockedPopUpClosed() {
		efManager.PlayEffect(EF.Effect.Close);
		SetStopDetectGesture(false);
		isMoving = false;
		GoToStoryMode();
	}

	/// <summary>
	/// Called from FixedUpdate when the hero finishes a leg. Leaving the title swaps to the target
	/// menu and starts the walk in from the opposite edge, or shows the locked pop-up; arriving at
	/// a stop point ends the walk and resumes looking around; leaving a mode menu shows the title
	/// with the hero entering from the matching edge.
	/// </summary>
	private void OnMoveFinished() {
		if(curScene == CURRENTSCENE.Title) {
			if(toWhere == WHERE.Left) {
				// Walked off the title's left edge, so the story menu starts with the hero
				// entering from its right edge.
				ShowStoryModeMenu(WHERE.Right, WHERE.Center);
			} else if(toWhere == WHERE.Center) {
				switch(fromWhere) {
				case WHERE.Left:
					isMoving = false;
					bLookAroundRun = true;
					break;
				case WHERE.Right:
					isMoving = false;
					bLookAroundRun = true;
					break;
				case WHERE.Down:
					isMoving = false;
					bLookAroundRun = true;
					break;
				case WHERE.Center:
					isMoving = false;
					bLookAroundRun = true;
					break;
				}
			} else if(toWhere == WHERE.Right) {
				// Dungeon and time attack stay locked until their Opened flag is 1; isMoving is
				// cleared first so the pop-up's close handler can start a new walk.
				if(SecuredPlayerPrefs.GetInt("InfiniteModeOpened", 0) == 1) {
					ShowInfiniteModeMenu(WHERE.Left, WHERE.Center);
				} else {
					isMoving = false;
					StartCoroutine(CallModeLockedPopUp(true));
				}
			} else if(toWhere == WHERE.Down) {
				if(SecuredPlayerPrefs.GetInt("TimeAttackModeOpened", 0) == 1) {
					ShowTimeAttackModeMenu(WHERE.Up, WHERE.Center);
				} else {
					isMoving = false;
					StartCoroutine(CallModeLockedPopUp(false));
				}
			}
		} else if(curScene == CURRENTSCENE.StoryModeMenu) {
			if(toWhere == WHERE.Center) {
				isMoving = false;
				bLookAroundRun = true;
			} else if(toWhere == WHERE.Right) {
				// Story menu left to the right, so the hero re-enters the title from its left
				// edge.
				ShowTitleMenu(WHERE.Left, WHERE.Center);
			}
		} else if(curScene == CURRENTSCENE.InfiniteModeMenu) {
			if(toWhere == WHERE.Center) {
				isMoving = false;
				bLookAroundRun = true;
			} else if(toWhere == WHERE.Left) {
				// Dungeon menu left to the left, so the hero re-enters the title from its right
				// edge.
				ShowTitleMenu(WHERE.Right, WHERE.Center);
			}
		} else if(curScene == CURRENTSCENE.TimeAttackMenu) {
			if(toWhere == WHERE.Center) {
				isMoving = false;
				bLookAroundRun = true;
			} else if(toWhere == WHERE.Up) {
				ShowTitleMenu(WHERE.Down, WHERE.Center);
			}
		}
	}

	/// <summary>
	/// Runs every fixed step (0.02 s from Awake): advances the walk frames every 0.2 s and, while
	/// isMoving, moves the hero by a share of the current leg per tick. Each step is the leg's full
	/// distance times timePassedForCharAnimation divided by 0.5 s or 0.4 s, so a leg takes about 25
	/// or 20 ticks.
	/// </summary>
	void FixedUpdate() {
		if(!bInitialized) {
			return;
		}

		if(bRun) {
			timePassedForCharAnimation += Time.deltaTime;
			timePassedForCharLookAround += Time.deltaTime;
			if(timePassedForCharAnimation > 0f) {

				// Frames advance every 0.2 s, a full four-frame cycle every 0.8 s.
				if(timePassedForCharLookAround >= 0.2f) {
					timePassedForCharLookAround = 0f;
					charAnimationIdx++;
					if(charAnimationIdx >= MAX_CHAR_SPRITE) {
						charAnimationIdx = 0;
						if(bLookAroundRun) {
							float angle = characterImage.transform.localRotation.y;
							if(angle == 0f) {
								angle = 180f;
							} else {
								angle = 0f;
							}
							characterImage.transform.localEulerAngles = new Vector3(0f, angle, 0f);
						}
					}

					// The frame set follows the hairband purchase flag.
					characterImage.sprite = bHairBandPurchased ? sprHeroHB[charAnimationIdx] : sprHero[charAnimationIdx];
					// The reward character on the title screen animates in step with the hero,
					// cycling frames 0, 1, 2.
					if(goGoblerRewardEvent.activeSelf) {
						goblerAnimationIdx = (goblerAnimationIdx == 2) ? 0 : goblerAnimationIdx + 1;
						imgGobler.sprite = sprGobler[goblerAnimationIdx];
					}
				}

				if(isMoving) {
					if(heroStepCount == 0) {
						efManager.PlayEffect(EF.Effect.Move1);
					} else if(heroStepCount == 5) {
						efManager.PlayEffect(EF.Effect.Move2);
					}

					heroStepCount = (heroStepCount == 10) ? 1 : heroStepCount + 1;

					float xPos 	= characterImage.transform.localPosition.x;
					float yPos 	= characterImage.transform.localPosition.y;
					float newXPos = 0f;
					float newYPos = 0f;

					if(curScene == CURRENTSCENE.Title) {
						if(toWhere == WHERE.Left) {
							characterImage.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
							xPos = characterImage.transform.localPosition.x;
							// Leftward leg from the title: on a 720-wide canvas the distance is -9
							// - (-425) = 416, so each 0.02 s tick moves 416 × 0.02 / 0.5 = 16.64
							// units and the edge is reached in about 25 ticks.
							newXPos = xPos - ((titleMenuPos.x - leftEndPos.x) * timePassedForCharAnimation / 0.5f);

							// The edge test uses the position from before this tick's step, so
							// OnMoveFinished runs on the tick after the hero reaches or passes the
							// edge.
							if(xPos <= leftEndPos.x) {
								OnMoveFinished();
							} else {
								bLookAroundRun = false;
								characterImage.transform.localPosition = new Vector3(newXPos, titleMenuPos.y, 0f);
							}
						} else if(toWhere == WHERE.Right) {
							characterImage.transform.localEulerAngles = new Vector3(0f, -180f, 0f);
							xPos = characterImage.transform.localPosition.x;
							newXPos = xPos + ((rightEndPos.x - titleMenuPos.x) * timePassedForCharAnimation / 0.5f);

							if(xPos >= rightEndPos.x) {
								OnMoveFinished();
							} else {
								bLookAroundRun = false;
								characterImage.transform.localPosition = new Vector3(newXPos, titleMenuPos.y, 0f);
							}
						} else if(toWhere == WHERE.Center) {
							// Returning to the title from a mode menu; fromWhere says which edge
							// the hero entered from.
							switch(fromWhere) {
							case WHERE.Left:
								xPos = characterImage.transform.localPosition.x;

								newXPos = xPos + ((titleMenuPos.x - leftEndPos.x) * timePassedForCharAnimation / 0.5f);
								if(xPos >= titleMenuPos.x) {
									OnMoveFinished();
								} else {
									bLookAroundRun = false;
									// Clamped so the hero stops exactly on the title stop.
									if(newXPos >= titleMenuPos.x) { newXPos = titleMenuPos.x; }
									characterImage.transform.localPosition = new Vector3(newXPos, titleMenuPos.y, 0f);
								}
								break;
							case WHERE.Right:
								xPos = characterImage.transform.localPosition.x;

								newXPos = xPos - ((rightEndPos.x - titleMenuPos.x) * timePassedForCharAnimation / 0.5f);
								if(xPos <= titleMenuPos.x) {
									OnMoveFinished();
								} else {
									bLookAroundRun = false;
									if(newXPos <= titleMenuPos.x) { newXPos = titleMenuPos.x; }
									characterImage.transform.localPosition = new Vector3(newXPos, titleMenuPos.y, 0f);
								}
								break;
							case WHERE.Down:
								yPos = characterImage.transform.localPosition.y;

								// Coming up from the bottom: downEndPos.y - titleMenuPos.y is
								// -273, so subtracting it raises y by 273 × 0.02 / 0.4 = 13.65
								// units per tick.
								newYPos = yPos - ((downEndPos.y - titleMenuPos.y) * timePassedForCharAnimation / 0.4f);
								if(yPos >= titleMenuPos.y) {
									OnMoveFinished();
								} else {
									bLookAroundRun = false;
									characterImage.transform.localPosition = new Vector3(titleMenuPos.x, newYPos, 0f);
								}
								break;
							}
						} else if(toWhere == WHERE.Down) {
							yPos = characterImage.transform.localPosition.y;

							// The walk down to the time attack menu uses a 0.4 s pace instead of
							// 0.5 s.
							newYPos = yPos - ((titleMenuPos.y - downEndPos.y) * timePassedForCharAnimation / 0.4f);
							if(yPos <= downEndPos.y) {
								OnMoveFinished();
							} else {
								bLookAroundRun = false;
								characterImage.transform.localPosition = new Vector3(titleMenuPos.x, newYPos, 0f);
							}
						}
					} else if(curScene == CURRENTSCENE.StoryModeMenu) {
						if(toWhere == WHERE.Center) {
							xPos = characterImage.transform.localPosition.x;

							// Enters the story menu from the right edge and clamps at
							// storyModePos.
							newXPos = xPos - ((rightEndPos.x - storyModePos.x) * timePassedForCharAnimation / 0.4f);
							if(xPos <= storyModePos.x) {
								OnMoveFinished();
							} else {
								if(newXPos <= storyModePos.x) { newXPos = storyModePos.x; }
								characterImage.transform.localPosition = new Vector3(newXPos, storyModePos.y, 0f);
							}
						} else if(toWhere == WHERE.Right) {
							characterImage.transform.localEulerAngles = new Vector3(0f, -180f, 0f);
							xPos = characterImage.transform.localPosition.x;
							newXPos = xPos + ((rightEndPos.x - storyModePos.x) * timePassedForCharAnimation / 0.4f);

							if(xPos >= rightEndPos.x) {
								OnMoveFinished();
							} else {
								bLookAroundRun = false;
								characterImage.transform.localPosition = new Vector3(newXPos, storyModePos.y, 0f);
							}
						}
					} else if(curScene == CURRENTSCENE.InfiniteModeMenu) {
						if(toWhere == WHERE.Center) {
							xPos = characterImage.transform.localPosition.x;

							// Enters the dungeon menu from the left edge and clamps at
							// dungeonModePos.
							newXPos = xPos + ((dungeonModePos.x - leftEndPos.x) * timePassedForCharAnimation / 0.5f);
							if(xPos >= dungeonModePos.x) {
								OnMoveFinished();
							} else {
								if(newXPos >= dungeonModePos.x) { newXPos = dungeonModePos.x; }
								characterImage.transform.localPosition = new Vector3(newXPos, dungeonModePos.y, 0f);
							}
						} else if(toWhere == WHERE.Left) {
							characterImage.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
							xPos = characterImage.transform.localPosition.x;
							newXPos = xPos - ((dungeonModePos.x - leftEndPos.x) * timePassedForCharAnimation / 0.5f);

							if(xPos <= leftEndPos.x) {
								OnMoveFinished();
							} else {
								bLookAroundRun = false;
								characterImage.transform.localPosition = new Vector3(newXPos, dungeonModePos.y, 0f);
							}
						}
					} else if(curScene == CURRENTSCENE.TimeAttackMenu) {
						// Time attack has no walk: arriving snaps the hero onto its stop, and
						// leaving upward finishes at once so the title's entry leg does the
						// moving.
						if(toWhere == WHERE.Center) {
							characterImage.transform.localPosition = new Vector3(timeAttackModePos.x, timeAttackModePos.y, 0f);
							OnMoveFinished();
						} else if(toWhere == WHERE.Up) {
							OnMoveFinished();
						}
					}
				}

				// Reset after each tick, so the next tick's step uses only the time since this
				// one.
				timePassedForCharAnimation = 0f;
			}
		}
	}

	/// <summary>
	/// Removes the Admob ads unless the hairband flag is set, waits delay seconds, then loads the
	/// scene asynchronously and checks each frame until it is done.
	/// </summary>
	private IEnumerator LoadScene(string sceneName, float delay) {
		if(!bHairBandPurchased) {
			myAdmob.HideAndDestroyAll();
		}

		yield return new WaitForSeconds(delay);
		AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
		while(!async.isDone) {
			yield return new WaitForSeconds(0f);
		}
		yield return null;
	}

	/// <summary>
	/// Activates the story panel, hides the others and places the hero at the right edge, keeping
	/// its y; the stored scene and leg let FixedUpdate walk it in when isMoving is still set.
	/// </summary>
	public void ShowStoryModeMenu(WHERE fromWh, WHERE toWh) {
		ShowStoryModePanel();
		storyModeSelectPanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(1.5f);
		HideTitlePanel();
		HideInfiniteModePanel();
		HideTimeAttackModePanel();
		characterImage.transform.localPosition = new Vector3(rightEndPos.x, characterImage.transform.localPosition.y, 0f);

		curScene = CURRENTSCENE.StoryModeMenu;
		fromWhere = fromWh;
		toWhere = toWh;
	}

	/// <summary>
	/// Shows the dungeon panel and places the hero at the left edge so FixedUpdate can walk it to
	/// dungeonModePos.
	/// </summary>
	public void ShowInfiniteModeMenu(WHERE fromWh, WHERE toWh) {
		ShowInfiniteModePanel();
		HideTitlePanel();
		HideStoryModePanel();
		HideTimeAttackModePanel();
		characterImage.transform.localPosition = new Vector3(leftEndPos.x, characterImage.transform.localPosition.y, 0f);

		curScene = CURRENTSCENE.InfiniteModeMenu;
		fromWhere = fromWh;
		toWhere = toWh;
	}

	/// <summary>
	/// The hero is placed at the left edge here, but FixedUpdate snaps it to timeAttackModePos when
	/// toWhere is Center.
	/// </summary>
	public void ShowTimeAttackModeMenu(WHERE fromWh, WHERE toWh) {
		ShowTimeAttackModePanel();
		HideStoryModePanel();
		HideInfiniteModePanel();
		HideTitlePanel();
		characterImage.transform.localPosition = new Vector3(leftEndPos.x, characterImage.transform.localPosition.y, 0f);
		timeAttackModePanel.transform.FindChild("StartNewButton").FindChild("Text").GetComponent<BoingBoing>().RunBoingBoingWithScaledMini();

		curScene = CURRENTSCENE.TimeAttackMenu;
		fromWhere = fromWh;
		toWhere = toWh;
	}

	/// <summary>
	/// Shows the title panel, hides the mode panels, starts the reward check when enabled
	/// (ShowRewardGobbler defaults to 1) and not already on screen, and places the hero where the
	/// entry leg begins: the title stop or just past the left, right or bottom edge.
	/// </summary>
	private void ShowTitleMenu(WHERE fromWh, WHERE toWh, bool bShowTitleImageAnimation = false) {
		ShowTitlePanel(bShowTitleImageAnimation);
		HideStoryModePanel();
		HideInfiniteModePanel();
		HideTimeAttackModePanel();

        if (SecuredPlayerPrefs.GetInt("ShowRewardGobbler", 1) == 1) {
            if (!goGoblerRewardEvent.activeSelf) {
                StartCoroutine(CheckUnityAdsInitializedAndCallGolberReward());
            }
        }

		curScene = CURRENTSCENE.Title;
		fromWhere = fromWh;
		toWhere = toWh;

		switch(fromWh) {
		case WHERE.Center:
			characterImage.transform.localPosition = new Vector3(titleMenuPos.x, titleMenuPos.y, 0f);
			characterImage.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			break;
		case WHERE.Left:
			characterImage.transform.localPosition = new Vector3(leftEndPos.x, leftEndPos.y, 0f);
			characterImage.transform.localEulerAngles = new Vector3(0f, -180f, 0f);
			break;
		case WHERE.Right:
			characterImage.transform.localPosition = new Vector3(rightEndPos.x, rightEndPos.y, 0f);
			characterImage.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			break;
		case WHERE.Down:
			characterImage.transform.localPosition = new Vector3(downEndPos.x, downEndPos.y, 0f);
			characterImage.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			break;
		}
	}

	/// <summary>
	/// Sets up the walk off the story menu's right edge; FixedUpdate does the moving and
	/// OnMoveFinished the panel swap.
	/// </summary>
	private void GoTitleMenuFromStoryMode() {
		fromWhere = WHERE.Left;
		toWhere = WHERE.Right;

		isMoving = true;
	}

	/// <summary>
	/// Sets up the walk off the dungeon menu's left edge.
	/// </summary>
	private void GoTitleMenuFromInfiniteMode() {
		fromWhere = WHERE.Right;
		toWhere = WHERE.Left;

		isMoving = true;
	}

	/// <summary>
	/// Sets up leaving the time attack menu upward, which FixedUpdate finishes at once.
	/// </summary>
	private void GoTitleMenuFromTimeAttackMode() {
		fromWhere = WHERE.Center;
		toWhere = WHERE.Up;

		isMoving = true;
	}

	/// <summary>
	/// Starts the leftward leg from the title and stops the title button bounce animations;
	/// curScene is set to Title so FixedUpdate uses the title branch.
	/// </summary>
	private void GoToStoryMode() {
		curScene = CURRENTSCENE.Title;
		toWhere = WHERE.Left;

		isMoving = true;
		bRun = true;

		txtStoryModeButton.GetComponent<BoingBoing>().StopBoingBoingScript();
		txtDungeonModeButton.GetComponent<BoingBoing>().StopBoingBoingScript();
		txtTimeAttackModeButton.GetComponent<BoingBoing>().StopBoingBoingScript();
	}

	private void GoInfinteMode() {
		curScene = CURRENTSCENE.Title;
		toWhere = WHERE.Right;

		isMoving = true;
		bRun = true;

		txtStoryModeButton.GetComponent<BoingBoing>().StopBoingBoingScript();
		txtDungeonModeButton.GetComponent<BoingBoing>().StopBoingBoingScript();
		txtTimeAttackModeButton.GetComponent<BoingBoing>().StopBoingBoingScript();
	}

	private void GoTimeAttackMode() {
		curScene = CURRENTSCENE.Title;
		toWhere = WHERE.Down;

		isMoving = true;
		bRun = true;

		txtStoryModeButton.GetComponent<BoingBoing>().StopBoingBoingScript();
		txtDungeonModeButton.GetComponent<BoingBoing>().StopBoingBoingScript();
		txtTimeAttackModeButton.GetComponent<BoingBoing>().StopBoingBoingScript();
	}

	/// <summary>
	/// Covers the screen with the loading panel, then loads the StoryMode scene after a one-second
	/// delay.
	/// </summary>
	private void LoadStoryMode() {
		loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();
		StartCoroutine(LoadScene("StoryMode", 1f));
	}

	private void LoadInfiniteMode() {
		loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();
		StartCoroutine(LoadScene("InfiniteMode", 1f));
	}

	private void LoadTimeAttackMode() {
		loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();
		StartCoroutine(LoadScene("TimeAttackMode", 1f));
	}

	/// <summary>
	/// Reloads this scene through the same delayed load as the mode scenes.
	/// </summary>
	public void LoadMainScene() {
		loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();
		StartCoroutine(LoadScene("Main", 1f));
	}

	private IEnumerator SetCurrentSceneToTitle(CURRENTSCENE cScene) {
		yield return new WaitForSeconds(0.5f);
		curScene = cScene;
	}

	/// <summary>
	/// Turns a drag into a move. The start y is scaled to a 720-unit height and drags starting
	/// within 60 units of the bottom or top are ignored, e.g. on a 1920-pixel screen y = 100
	/// becomes 37.5 and is dropped. The longer axis decides the direction; while the hero walks,
	/// the direction is queued in nextMove instead.
	/// </summary>
	private void CheckValidGestureAndMove() {
		float topAreaYPos = startPos.y * 720f / Screen.height;
		if(topAreaYPos < 60f || topAreaYPos > 660f ) {
			return;
		}

		float swipeDistY = (new Vector3(0, curPos.y, 0) - new Vector3(0, startPos.y, 0)).magnitude;
		float swipeDistX = (new Vector3(curPos.x, 0, 0) - new Vector3(startPos.x, 0, 0)).magnitude;

		if(swipeDistY > swipeDistX) {
			if(swipeDistY > minSwipeDistY) {

				//sound
				efManager.PlayEffect(EF.Effect.Gesture);

				// Screen y grows upward, so a negative sign is a downward swipe.
				float swipeVal = Mathf.Sign(curPos.y - startPos.y);
				if(swipeVal < 0) {
					if(!isMoving) {
						MoveDown();
					} else {
						nextMove = DIRECTION.Down;
					}
					bTouchBegan = false;
				} else {
					if(!isMoving) {
						MoveUp();
					} else {
						nextMove = DIRECTION.Up;
					}
					bTouchBegan = false;
				}
			}
		} else {
			if(swipeDistX > minSwipeDistX) {

				//sound
				efManager.PlayEffect(EF.Effect.Gesture);

				float swipeVal = Mathf.Sign(curPos.x - startPos.x);
				if(swipeVal > 0) {
					if(!isMoving) {
						MoveRight();
					} else {
						nextMove = DIRECTION.Right;
					}
					bTouchBegan = false;
				} else if(swipeVal < 0) {
					if(!isMoving) {
						MoveLeft();
					} else {
						nextMove = DIRECTION.Left;
					}
					bTouchBegan = false;
				}
			}
		}
	}

	/// <summary>
	/// Places the title panel, bounces the story button and any unlocked mode buttons, starts the
	/// drifting effect, and either runs the drop-in or puts the title image at its final y of 320.
	/// </summary>
	private void ShowTitlePanel(bool bShowTitleImageAnimation) {
		goTitleTree.SetActive(true);
		titlePanel.gameObject.SetActive(true);
		titlePanel.transform.localPosition = Vector3.zero;
		txtStoryModeButton.GetComponent<BoingBoing>().RunBoingBoingWithScaledMini();
		if(SecuredPlayerPrefs.GetInt("InfiniteModeOpened", 0) == 1) {
			txtDungeonModeButton.GetComponent<BoingBoing>().RunBoingBoingWithScaledMini();
		}
		if(SecuredPlayerPrefs.GetInt("TimeAttackModeOpened", 0) == 1) {
			txtTimeAttackModeButton.GetComponent<BoingBoing>().RunBoingBoingWithScaledMini();
		}
		bEffectRun = true;
		StartCoroutine(MainEffectRunCR());

		if(bShowTitleImageAnimation) {
			StartCoroutine(MoveDownTitleImageCR());
		} else {
			goTitleImage.transform.localPosition = new Vector3(0f, 320f);
			goTitleImage.SetActive(true);
		}
	}

	/// <summary>
	/// Three-step drop-in from y 960: fall at 500 units per second to 310, hold 0.2 s, rise at 300
	/// units per second to 320, then clear the flag.
	/// </summary>
	private IEnumerator MoveDownTitleImageCR() {
		if(bDoTitleImageAnimation) {
			yield break;
		}

		bDoTitleImageAnimation = true;
		titleImageAnimationStep = 0;
		float timePassedForTitleImageAnimation = 0f;

		goTitleImage.transform.localPosition = new Vector3(0f, 960f);
		goTitleImage.SetActive(true);

		// Clears the JustReset marker whenever the drop-in plays.
		if(SecuredPlayerPrefs.GetInt("JustReset", 0) == 1) {
			SecuredPlayerPrefs.SetInt("JustReset", 0);
			SecuredPlayerPrefs.Save();
		}

		while(bDoTitleImageAnimation) {
			yield return new WaitForSeconds(0f);

			timePassedForTitleImageAnimation += Time.deltaTime;

			if(titleImageAnimationStep == 0) {
				float yPos = goTitleImage.transform.localPosition.y;
				yPos -= 500f * timePassedForTitleImageAnimation;
				if(yPos <= 310f) {
					yPos = 310f;
					titleImageAnimationStep += 1;
				}

				goTitleImage.transform.localPosition = new Vector3(0f, yPos);

				// The timer is reset every frame during movement, so each frame moves by its own
				// duration.
				timePassedForTitleImageAnimation = 0f;
			} else if(titleImageAnimationStep == 1) {
				if(timePassedForTitleImageAnimation >= 0.2f) {
					titleImageAnimationStep += 1;

					timePassedForTitleImageAnimation = 0f;
				}
			} else if(titleImageAnimationStep == 2) {
				float yPos = goTitleImage.transform.localPosition.y;
				yPos += 300f * timePassedForTitleImageAnimation;
				if(yPos >= 320f) {
					yPos = 320f;
					titleImageAnimationStep += 1;
				}

				goTitleImage.transform.localPosition = new Vector3(0f, yPos);

				timePassedForTitleImageAnimation = 0f;
			} else {
				bDoTitleImageAnimation = false;
			}
		}
	}

	/// <summary>
	/// Each step moves effectImage1 by 640 / 30 ≈ 21.3 units per second and mirrors effectImage2
	/// around x = 0; a sweep of 1280 units takes about 60 s before it turns.
	/// </summary>
	private IEnumerator MainEffectRunCR() {
		while(bEffectRun) {
			yield return new WaitForSeconds(0f);

			timePassedForEffect += Time.deltaTime;

			if(timePassedForEffect >= 0.02f) {
				float xPos = effectImage1.transform.localPosition.x;
				float yPos = effectImage1.transform.localPosition.y;

				if(bEffect1ToTheLeft) {
					xPos -= 640 * timePassedForEffect / 30;
				} else {
					xPos += 640 * timePassedForEffect / 30;
				}

				effectImage1.transform.localPosition = new Vector3(xPos, yPos, 0f);
				effectImage2.transform.localPosition = new Vector3(xPos * -1f, yPos, 0f);

				if(xPos <= -640) {
					bEffect1ToTheLeft = false;
				} else if(xPos >= 640) {
					bEffect1ToTheLeft = true;
				}

				timePassedForEffect = 0f;
			}
		}
	}

	/// <summary>
	/// Stops the effect loop and moves the panel off-screen before hiding it.
	/// </summary>
	private void HideTitlePanel() {
		bEffectRun = false;
		titlePanel.transform.localPosition = new Vector3(0f, 1280f, 0f);
		titlePanel.gameObject.SetActive(false);
		goTitleTree.SetActive(false);
	}

	private void ShowStoryModePanel() {
		storyModePanel.gameObject.SetActive(true);
		storyModePanel.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Each mode panel is parked 1280 units off-screen in its own direction when hidden.
	/// </summary>
	private void HideStoryModePanel() {
		storyModePanel.transform.localPosition = new Vector3(-1280f, 0f, 0f);
		storyModePanel.gameObject.SetActive(false);
	}

	private void ShowInfiniteModePanel() {
		infiniteModePanel.gameObject.SetActive(true);
		infiniteModePanel.transform.localPosition = Vector3.zero;
		infiniteModePanel.transform.FindChild("TrophyMenuButton").GetComponent<BoingBoing>().RunBoingBoingWithScaledMini();
	}

	private void HideInfiniteModePanel() {
		infiniteModePanel.transform.FindChild("TrophyMenuButton").GetComponent<BoingBoing>().StopBoingBoingScript();
		infiniteModePanel.transform.localPosition = new Vector3(1280f, 0f, 0f);
		infiniteModePanel.gameObject.SetActive(false);
	}

	private void ShowTimeAttackModePanel() {
		timeAttackModePanel.gameObject.SetActive(true);
		// Scores are shown with group separators, e.g. 1234567 as 1,234,567 under an English
		// culture.
		recentScore.text = string.Format("{0:#,##0}", SecuredPlayerPrefs.GetInt("TimeAttackRecentScore", 0));
		bestScore.text = string.Format("{0:#,##0}", SecuredPlayerPrefs.GetInt("TimeAttackBestScore", 0));
		timeAttackModePanel.transform.localPosition = Vector3.zero;
	}

	private void HideTimeAttackModePanel() {
		timeAttackModePanel.transform.localPosition = new Vector3(0f, -1280f, 0f);
		timeAttackModePanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Left swipe: the title goes to the story menu, the dungeon menu goes back to the title, the
	/// story menu ignores it.
	/// </summary>
	private void MoveLeft() {
		if(curScene == CURRENTSCENE.Title) {
			GoToStoryMode();
		} else if(curScene == CURRENTSCENE.StoryModeMenu) {
		} else if(curScene == CURRENTSCENE.InfiniteModeMenu) {
			GoTitleMenuFromInfiniteMode();
		}
	}

	/// <summary>
	/// Right swipe: the title goes to the dungeon menu, the story menu goes back to the title.
	/// </summary>
	private void MoveRight() {
		if(curScene == CURRENTSCENE.Title) {
			GoInfinteMode();
		} else if(curScene == CURRENTSCENE.StoryModeMenu) {
			GoTitleMenuFromStoryMode();
		} else if(curScene == CURRENTSCENE.InfiniteModeMenu) {
		}
	}

	/// <summary>
	/// Down swipe acts only on the title, starting the walk to time attack.
	/// </summary>
	private void MoveDown() {
		if(curScene == CURRENTSCENE.Title) {
			GoTimeAttackMode();
		}
	}

	/// <summary>
	/// Up swipe acts only in the time attack menu, returning to the title.
	/// </summary>
	private void MoveUp() {
		if(curScene == CURRENTSCENE.TimeAttackMenu) {
			GoTitleMenuFromTimeAttackMode();
		}
	}

	/// <summary>
	/// Blocks or unblocks queued moves and touch gestures in Update.
	/// </summary>
	public void SetStopDetectGesture(bool bStop) {
		stopDetectGesture = bStop;
	}

	/// <summary>
	/// Closes the topmost open item, checked in a fixed order: common pop-up, late reward, shop,
	/// review, credits, portal, reset, episode dialog, menu. On the title with nothing open it
	/// shows the exit pop-up; in a mode menu it returns to the title.
	/// </summary>
	public void OnAndroidBackButtonClicked() {
		if(GameObject.Find("CommonPopUpPanel") != null) {
			GameObject.Find("CommonPopUpPanel").transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().OnOKButtonClicked();
		} else if(goLateRewardPopUpPanel.activeSelf) {
			OnLateRewardPopUpClosed();
		} else if(GameObject.Find("ShopPopUpPanel") != null) {
			GameObject.Find("ShopPopUpPanel").transform.FindChild("ShopManager").GetComponent<ShopPopUpScript>().OnPopUpCloseButtonClicked();
		} else if(GameObject.Find("ReviewPopUpPanel") != null) {
			GameObject.Find("ReviewPopUpPanel").transform.FindChild("ReviewManager").GetComponent<ReviewPopUpScript>().OnLaterButtonClicked();
		} else if(GameObject.Find("CreditsPanel") != null) {
			if(GameObject.Find("CreditsPanel").activeSelf) {
				GameObject.Find("MenuPanel").transform.FindChild("MenuManager").GetComponent<MenuScript>().OnCreditsCloseButtonClicked();
			}
		} else if(GameObject.Find("PortalPopUpPanel") != null) {
			GameObject.Find("PortalPopUpPanel").transform.FindChild("PortalManager").GetComponent<PortalPopUpScript>().OnNoButtonClicked();
		} else if(GameObject.Find("ResetPopUpPanel") != null) {
			GameObject.Find("MenuPanel").transform.FindChild("MenuManager").GetComponent<MenuScript>().OnResetPopUpNoButtonClicked();
		} else if(GameObject.Find("EpisodeDialogPanel") != null) {
			GameObject.Find("EpisodeDialogPanel").transform.FindChild("EpisodeDialogManager").GetComponent<EpisodeDialogScript>().OnNextDialogPopUpCloseButtonClicked();
		} else if(GameObject.Find("MenuPanel") != null) {
			GameObject.Find("MenuPanel").transform.FindChild("MenuManager").GetComponent<MenuScript>().OnCloseButtonClicked();
		} else if(titlePanel.gameObject.activeSelf) {
			if(goExitPopUpPanel.activeSelf) {
				OnExitPopUpPanelNoButtonClicked();
            } else if (goGoblerRewardEvent.activeSelf && goGoblerRewardAvailablePopUp.activeSelf) {
                OnGoblerRewardPopUpNoClicked();
            } else if (goGoblerRewardEvent.activeSelf && goGoblerRewardUnavailablePopUp.activeSelf) {
                OnGoblerRewardPopUpNoClicked();
            } else {
				efManager.PlayEffect(EF.Effect.Select);
				SetStopDetectGesture(true);
				goExitPopUpPanel.SetActive(true);
				// With an exit banner loaded and no hairband purchase, the pop-up moves up 75
				// units and its BGPanel down 75 so the backdrop stays centred, and the sponsor
				// panel and banner are shown.
				if(!bHairBandPurchased && myAdmob.IsExitPopUpBannerLoaded) {
					goExitPopUpPanel.transform.localPosition = new Vector3(0f, 75f);
					goExitPopUpPanel.transform.FindChild("BGPanel").localPosition = new Vector3(0f, -75f);
					goSponsorTitlePanel.SetActive(true);
					myAdmob.ShowExitPopUpBanner();
				} else {
					goExitPopUpPanel.transform.localPosition = Vector3.zero;
					goExitPopUpPanel.transform.FindChild("BGPanel").localPosition = Vector3.zero;
				}
			}
		} else if(storyModePanel.gameObject.activeSelf || infiniteModePanel.gameObject.activeSelf || timeAttackModePanel.gameObject.activeSelf) {
			OnMenuBackButtonClicked();
		}
	}

	/// <summary>
	/// Hides the exit pop-up, sponsor panel and banner, then re-enables gestures.
	/// </summary>
	public void OnExitPopUpPanelNoButtonClicked() {
		efManager.PlayEffect(EF.Effect.Close);
		goExitPopUpPanel.SetActive(false);
		goSponsorTitlePanel.SetActive(false);
		if(!bHairBandPurchased) {
			myAdmob.HideExitPopUpBanner();
		}
		SetStopDetectGesture(false);
	}

    public void OnExitPopUpPanelYesButtonClicked() {
        efManager.PlayEffect(EF.Effect.Select);
        StartCoroutine(ApplicationQuitCR());
    }

	/// <summary>
	/// Removes ads and the sponsor panel, waits for the end of the frame, then quits.
	/// </summary>
	private IEnumerator ApplicationQuitCR() {
		if(!bHairBandPurchased) {
			myAdmob.HideAndDestroyAll();
		}
		goSponsorTitlePanel.SetActive(false);
		yield return new WaitForEndOfFrame();
		Application.Quit();
	}

	/// <summary>
	/// Per frame: the Android back key, then a queued move once the hero stops, then touch
	/// tracking. stopDetectGesture blocks everything after the back key.
	/// </summary>
	void Update() {

		if(!bInitialized) {
			return;
		}

		//Android system back button event
		if(Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape)) {
			OnAndroidBackButtonClicked();
		}

		if(stopDetectGesture) {
			return;
		}

		//move if char stopped
		if(!isMoving) {
			// Runs the move queued during the previous walk, then clears the queue whether or not
			// the move applied to the current menu.
			switch(nextMove) {
			case DIRECTION.Left:
				MoveLeft();
				break;
			case DIRECTION.Right:
				MoveRight();
				break;
			case DIRECTION.Down:
				MoveDown();
				break;
			case DIRECTION.Up:
				MoveUp();
				break;
			default:
				break;
			}

			nextMove = DIRECTION.Undefined;
		}

		#region Touch control
		if(Input.touchCount > 0) {
			// Only the first touch is tracked; Moved and Stationary both check the gesture, so a
			// drag that pauses past the threshold still registers.
			Touch touch = Input.touches[0];
			switch(touch.phase) {
			case TouchPhase.Began:
				startPos = touch.position;
				bTouchBegan = true;
				break;
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				if(bTouchBegan) {
					curPos = touch.position;
					CheckValidGestureAndMove();
				}
				break;
			case TouchPhase.Ended:
				// Lifting the finger ends tracking, so a new swipe needs a new touch.
				bTouchBegan = false;
				break;
			}
		}
		#endregion Touch control
	}
	#endregion

}
