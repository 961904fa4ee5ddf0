/*
 * Runs the story-mode scene's startup and its input handling each frame. Start launches the
 * Initialize coroutine. Initialize finds or creates the persistent manager objects and waits until
 * each linked component reports Initialized. It then builds the 16-by-12 grids of tile and object
 * images, the character, save-point and quest-panel images, sets bInitialized and starts a new
 * game. Update does nothing until that flag is set. After that it routes the Android back key,
 * replays a queued nextMove once isMoving is false, and turns the first touch's start and current
 * positions into moves through CheckValidGestureAndMove.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public partial class StoryModeScene : MonoBehaviour {
	private static Dictionary<string, object> dict = new Dictionary<string, object>();

	/// <summary>
	/// Grid width and height in cells. Initialize sizes mapTileImages and objImages as [MAX_Y,
	/// MAX_X], so those arrays are indexed row first.
	/// </summary>
	public static int MAX_X = 12;
	public static int MAX_Y = 16;
	public static int MAX_CHAR_SPRITE = 4;
	public static int MAX_MONSTER_SPRITE = 3;
	/// <summary>
	/// Length of sprQuestItem, which Initialize allocates.
	/// </summary>
	public static int MAX_QUESTITEM_SPRITE = 4;
	public static int MAX_SAVEPOINT_SPRITE = 3;
	public static int MAX_MONSTERC_COUNT = 10;

	private IAPurchaser iapPurchaser;
	public AdmobStoryScript myAdmob;
	private ZENRATIAUnityAdsScript unityAdsManager;

	private ActionAfterShowingInterstitial actionAfterInterstitial = ActionAfterShowingInterstitial.Undefined;

	private LocalizedString localString;
	private int langCode;
	private CanvasGroup loadingPanel;

	private bool bShowInterstitialThisTime;

	private bool bHairBandPurchased;
	private bool bModesUnlockedJustBefore;

	private bool bKilledMyMonsterAtThisStage;
	private bool bHairBandPRAnimationPlayedAtThisStage;

	private bool bDoHairBandPRAnimation;
	private int hairBandAnimationStep;

	/// <summary>
	/// Set only at the end of Initialize. Update returns at once while it is false, and Start
	/// launches Initialize only when it is false.
	/// </summary>
	private bool bInitialized = false;

	/// <summary>
	/// Loaded in Initialize from SecuredPlayerPrefs, defaulting to 3 when the key is absent.
	/// </summary>
	private int smoothnessValue;

	/// <summary>
	/// One Image per grid cell, indexed [y, x] and parented under MapTiles. objImages uses the same
	/// cell positions under the Objs panel.
	/// </summary>
	private Image[,] mapTileImages;
	private Image[,] objImages;
	private Image[] monsterAImages;
	private Image[] monsterALowerMaskImageParent;
	private Image[] monsterALowerMaskImage;
	private Image[] monsterALowerMaskBGImage;
	private Image[] monsterBImages;
	private Image[] monsterBLowerMaskImageParent;
	private Image[] monsterBLowerMaskImage;
	private Image[] monsterBLowerMaskBGImage;
	private Image[] monsterCImages;
	private Image[] monsterCLowerMaskImageParent;
	private Image[] monsterCLowerMaskImage;
	private Image[] monsterCLowerMaskBGImage;
	private Image characterImage;
	private Image characterLowerMaskImageParent;
	private Image characterLowerMaskImage;
	private Image characterLowerMaskBGImage;
	private Image characterInfiniteImage;
	private Image[] monsterCInfiniteImage;
	private Image savePointImage;
	private Image questClearImage;
	private Image questClearPopUpImage;
	/// <summary>
	/// Found under GameSprites/Alpha and cloned for every grid cell and for the save-point,
	/// character and character-infinite images.
	/// </summary>
	private Image imageTemplate;

	private Sprite sprGroundOff;
	private Sprite sprStone;

	private Sprite[] sprQuestItem;
	private Sprite sprQuestComplete;

	private float timePassedForQuestCompleteAnimation = 0f;
	private int questCompleteAnimationStep = 0;
	private int questCompleteMoveCount = 0;

	private CanvasGroup questCompleteBGPanel;
	private CanvasGroup questCompleteStarBGImagePanel;

	public StoryModeGameInfo gameInfo;
	public GameOverScript gameOver;
	public KillMonsterScript killMonster;
	public Utility util;
	public ObjectSprites objSprites;
	public StoryModeSprites storySprites;
	public CharacterSprites charSprites;

	public Image imgCanvasBGPanelBG;

	private bool isProcessingMonsterC = false;

	private bool bDoFrameAnimation;
	private bool bDoQuestClearAnimation;
	private bool isMovingOnEmpty;
	private float timePassedForCharRestAnimation;
	private float timePassedForCharAnimation;
	private float timePassedForQeustClearAnimation;
	private int savePointAnimationIdx;
	private int charAnimationIdx;
	private bool bCharMoveUp;
	private int monsterAnimationIdx = 0;
	private int monsterCAnimationIdx = 0;
	private int questItemAnimationIdx = 0;
	private int questClearAnimationIdx = 0;
	/// <summary>
	/// startPos is recorded in the Began phase of the first touch, and curPos is refreshed on each
	/// Moved or Stationary frame. Both are screen pixels.
	/// </summary>
	private Vector2 startPos;
	private Vector2 curPos;
	/// <summary>
	/// True from a touch's Began phase until the touch ends or a swipe is accepted. Clearing it on
	/// acceptance means one touch yields at most one move.
	/// </summary>
	private bool bTouchBegan;
	/// <summary>
	/// Thresholds in raw screen pixels that CheckValidGestureAndMove uses, so the same physical
	/// swipe length counts for more pixels on denser screens.
	/// </summary>
	private float minSwipeDistY = 30.0f;
	private float minSwipeDistX = 30.0f;
	/// <summary>
	/// Direction waiting to be played. Update dispatches it only while isMoving is false, then
	/// resets it to Undefined right after the dispatch.
	/// </summary>
	private DIRECTION nextMove = DIRECTION.Undefined;
	private DIRECTION lastMove = DIRECTION.Undefined;
	private int heroStepCount = 1;

	private string stageMoves;
	private string currentQuestMoves;
	private string stageBestMoves;

	private Text currentStageMovesValue;

	/// <summary>
	/// While true, Update leaves nextMove queued instead of dispatching it.
	/// </summary>
	private bool isMoving = false;

	private CanvasGroup infiniteMoveContinueButtonCG;
	private CanvasGroup upperMenuPanel;
	private CanvasGroup[] questListPanel;

	/// <summary>
	/// When true, Update skips move replay and touch handling, but the Android back key is still
	/// processed because it is checked first.
	/// </summary>
	private bool stopDetectGesture = false;
	private int infiniteLoopCount;
	private int[] monsterCInfiniteLoopCount;
	private bool[] isMonsterCMoving;
	private bool[] isMonsterCMovingOnEmpty;
	private bool[] isMonsterBMoving;

	private bool bDoHeroStopAnimation;
	private float timePassedForHeroStopAnimation;
	private int heroStopAnimationStep;
	private int heroStopOverMoveCount;

	private bool[] bDoMonsterCStopAnimation;
	private float[] timePassedForMonsterCStopAnimation;
	private int[] MonsterCStopAnimationStep;
	private int[] MonsterCStopOverMoveCount;

	private bool isMenuPanelShowing = false;

	private BG bgManager;
	private EF efManager;

	private CanvasGroup cgTutorialPanel;
	private Image imgSwipe;
	private Image imgFinger;
	private bool bDoTutorialAnimation;
	private float timePassedForTutorialAnimation;
	private int tutorialAnimationStep;

	private DIRECTION tutorialDir = DIRECTION.Undefined;
	private TUTORIALTEXT eTutorialStatus = TUTORIALTEXT.Undefined;

	private GameObject goScrollSwordBox;
	private bool swordAvaiable = false;

	private Text txtGoldBoxCurrentHave;
	private bool bJustRevivedBefore;

	private GameObject maskImageTemplate;

	public GameObject goHairBandPRPanel;
	public GameObject goBonusStageRewardPopUpPanel;

	/// <summary>
	/// True only when the stored StoryDifficultyEasy value equals 1.
	/// </summary>
	private bool isDifficultyEasy;

	private float tutorialHelpTextPlayTime = 5f;

	/// <summary>
	/// Start creates this enumerator from ShowTutorialHelpTextCR but does not run it.
	/// </summary>
	IEnumerator IETutorialHelpPanel;
	public GameObject goTutorialHelpPanel;
	public Text txtTutorialHelp;

	bool isTutorialHelpTextShowing = false;
	public Image imgQuestQuestionMark;

	/// <summary>
	/// Acts on only the first match in this chain of name lookups, so each press handles one panel:
	/// popups first, then menu, dialogs, revival, the kill and game-over screens, and stage clear.
	/// If none of these applies and no MenuPanel exists, the press opens the menu.
	/// </summary>
	public void OnAndroidBackButtonClicked() {
		if (GameObject.Find ("CommonPopUpPanel") != null) {
			GameObject.Find ("CommonPopUpPanel").transform.FindChild ("CommonPopUpManager").GetComponent<CommonPopUpScript> ().OnOKButtonClicked ();
		} else if (GameObject.Find ("ShopPopUpPanel") != null) {
			GameObject.Find ("ShopPopUpPanel").transform.FindChild ("ShopManager").GetComponent<ShopPopUpScript> ().OnPopUpCloseButtonClicked ();
		} else if (GameObject.Find ("ReviewPopUpPanel") != null) {
			GameObject.Find ("ReviewPopUpPanel").transform.FindChild ("ReviewManager").GetComponent<ReviewPopUpScript> ().OnLaterButtonClicked ();
		} else if (GameObject.Find ("PortalPopUpPanel") != null) {
			GameObject.Find ("PortalPopUpPanel").transform.FindChild ("PortalManager").GetComponent<PortalPopUpScript> ().OnNoButtonClicked ();
		} else if (GameObject.Find ("ResetPopUpPanel") != null) {
			// The reset popup's No action belongs to MenuScript, so it is reached through
			// MenuPanel rather than through ResetPopUpPanel's own children.
			GameObject.Find ("MenuPanel").transform.FindChild ("MenuManager").GetComponent<MenuScript> ().OnResetPopUpNoButtonClicked ();
		} else if (GameObject.Find ("EpisodeDialogPanel") != null) {
			GameObject.Find ("EpisodeDialogPanel").transform.FindChild ("EpisodeDialogManager").GetComponent<EpisodeDialogScript> ().OnNextDialogPopUpCloseButtonClicked ();
		} else if (GameObject.Find ("MenuPanel") != null) {
			GameObject.Find ("MenuPanel").transform.FindChild ("MenuManager").GetComponent<MenuScript> ().OnCloseButtonClicked ();
		} else if (GameObject.Find ("DialogPanel") != null) {
			GameObject.Find ("DialogPanel").transform.FindChild ("DialogManager").GetComponent<DialogScript> ().OnDialogNextClicked ();
		} else if (GameObject.Find ("RevivalPopUpPanel") != null) {
			// If the revival popup was opened by the retry button, back closes it; otherwise back
			// acts as the retry button.
			if (GameObject.Find ("RevivalPopUpPanel").transform.FindChild ("RevivalManager").GetComponent<RevivalPopUpScript> ().ByRetryButton) {
				GameObject.Find ("RevivalPopUpPanel").transform.FindChild ("RevivalManager").GetComponent<RevivalPopUpScript> ().OnPopUpCloseButtonClicked ();
			} else {
				GameObject.Find ("RevivalPopUpPanel").transform.FindChild ("RevivalManager").GetComponent<RevivalPopUpScript> ().OnRetryButtonClicked ();
			}
		} else if (killMonster.IsActiveSelf ()) {
			//Do nothing
		} else if (gameOver.IsActiveSelf ()) {
			gameOver.GameOverContinueButtonClicked ();
		} else if (questCompleteBGPanel.gameObject.activeSelf && questCompleteBGPanel.transform.FindChild ("StageClearStarPanel").GetComponent<CanvasGroup> ().alpha == 1.0f) {
			OnStageClearGoMainButtonClicked ();
		} else if (GameObject.Find ("MenuPanel") == null) {
			OnMenuButtonClicked ();
		}
	}

	void Update() {
		if (!bInitialized) {
			return;
		}

		// Unity reports the Android back button as an Escape key-up. This check sits before the
		// stopDetectGesture return, so back keeps working while gestures are blocked.
		if (Application.platform == RuntimePlatform.Android) {
			if (Input.GetKeyUp (KeyCode.Escape)) {
				OnAndroidBackButtonClicked ();
			}
		}

		if (stopDetectGesture) {
			return;
		}

		// Plays a queued move once the current one has finished. MoveX(false) is the same call a
		// live swipe makes.
		if (!isMoving) {
			switch (nextMove) {
			case DIRECTION.Up:
				MoveUp (false);
				break;
			case DIRECTION.Down:
				MoveDown (false);
				break;
			case DIRECTION.Left:
				MoveLeft (false);
				break;
			case DIRECTION.Right:
				MoveRight (false);
				break;
			default:
				break;
			}
			nextMove = DIRECTION.Undefined;
		}

		// Only the first touch is read; any other fingers are ignored.
		if (Input.touchCount > 0) {
			Touch touch = Input.touches [0];
			switch (touch.phase) {
			case TouchPhase.Began:
				startPos = touch.position;
				this.bTouchBegan = true;
				break;
			// Stationary is treated like Moved. A finger that stops after travelling past the
			// threshold is therefore re-checked every frame until a move is accepted.
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				if (this.bTouchBegan) {
					curPos = touch.position;
					CheckValidGestureAndMove ();
				}
				break;
			// Canceled falls to default and leaves bTouchBegan set; the next Began overwrites
			// startPos anyway.
			case TouchPhase.Ended:
				this.bTouchBegan = false;
				break;
			default:
				break;
			}
		}
	}

	/// <summary>
	/// Compares travel along each axis from startPos to curPos. The larger axis decides, and a tie
	/// goes to the horizontal branch. Example: start (100,200) and current (140,215) give dx 40 and
	/// dy 15, so 40 &gt; 30 triggers MoveRight. A vertical swipe refused by the edge limits keeps
	/// bTouchBegan set and is tried again on later frames.
	/// </summary>
	private void CheckValidGestureAndMove() {
		// Start y rescaled to a 720-unit-tall reference. For example, on a 1440-pixel-high screen
		// a touch starting at y=60 gives 30.
		float topAreaYPos = startPos.y * 720f / Screen.height;

		// Zeroing the other two components lets magnitude return the absolute difference on a
		// single axis.
		Vector3 posY_1 = new Vector3(0, curPos.y, 0);
		Vector3 posY_2 = new Vector3(0, startPos.y, 0);
		Vector3 posX_1 = new Vector3(curPos.x, 0, 0);
		Vector3 posX_2 = new Vector3(startPos.x, 0, 0);
		float distTraveledY = (posY_1 - posY_2).magnitude;
		float distTraveledX = (posX_1 - posX_2).magnitude;

		if (distTraveledY > distTraveledX) {
			if (distTraveledY > this.minSwipeDistY) {
				timePassedForCharRestAnimation = 0.0f;

				float direction = Mathf.Sign (curPos.y - startPos.y);
				if (direction > 0) {
					// Touch y grows upward, so upward swipes starting within 50 reference units of
					// the bottom are ignored, as are downward swipes starting above 670. The
					// horizontal branch has no such edge limit.
					if (topAreaYPos >= 50.0f) {
						efManager.PlayEffect (EF.Effect.Gesture);
						MoveUp (false);
						bTouchBegan = false;
					}
				} else if (direction < 0) {
					if (topAreaYPos <= 670.0f) {
						efManager.PlayEffect (EF.Effect.Gesture);
						MoveDown (false);
						bTouchBegan = false;
					}
				}
			}
		} else if (distTraveledX > this.minSwipeDistX) {
			timePassedForCharRestAnimation = 0.0f;

			// The gesture effect plays before the sign check, which is safe because dx above the
			// threshold is never zero.
			efManager.PlayEffect (EF.Effect.Gesture);
			float direction = Mathf.Sign(curPos.x - startPos.x);
			if (direction > 0) {
				MoveRight (false);
				bTouchBegan = false;
			} else if (direction < 0) {
				MoveLeft (false);
				bTouchBegan = false;
			}
		}
	}

	/// <summary>
	/// Sets the fixed physics step to 0.2 s, which is 5 FixedUpdate calls per second, and disables
	/// vsync so frames are not paced by the display refresh.
	/// </summary>
	void Awake() {
		Time.fixedDeltaTime = 0.2f;
		QualitySettings.vSyncCount = 0;
	}

	void Start() {
		IETutorialHelpPanel = ShowTutorialHelpTextCR ();
		goTutorialHelpPanel.SetActive (false);

		if (!bInitialized) {
			StartCoroutine(Initialize());
		}
	}

	/// <summary>
	/// Runs as a coroutine so it can wait across frames for the linked components before building
	/// the scene. It hides the lower and upper panels first and shows the loading panel until the
	/// setup is nearly done.
	/// </summary>
	IEnumerator Initialize() {
		HideLowerInfoPanel ();
		HideUpperMenuPanel ();

		loadingPanel = GameObject.Find ("LoadingPanel").GetComponent<CanvasGroup> ();
		loadingPanel.GetComponent<LoadingScript> ().ShowLoadingPanelImmediate ();

		// Each manager is reused if a GameObject with that name already exists, otherwise it is
		// created. DontDestroyOnLoad on a component keeps its whole GameObject across scene loads.
		if (GameObject.Find ("BGManager") != null) {
			bgManager = GameObject.Find ("BGManager").GetComponent<BG> ();
			DontDestroyOnLoad (bgManager);
		} else {
			GameObject bgObj = new GameObject ("BGManager");
			bgManager = bgObj.AddComponent<BG> ();
			DontDestroyOnLoad (bgManager);
		}

		if (GameObject.Find ("EFManager") != null) {
			efManager = GameObject.Find ("EFManager").GetComponent<EF> ();
			DontDestroyOnLoad (efManager);
		} else {
			GameObject efObj = new GameObject ("EFManager");
			efManager = efObj.AddComponent<EF> ();
			DontDestroyOnLoad (efManager);
		}


		if (GameObject.Find ("LocalizedStringManager") != null) {
			localString = GameObject.Find ("LocalizedStringManager").GetComponent<LocalizedString> ();
			DontDestroyOnLoad (localString);
		} else {
			GameObject obj = new GameObject ("LocalizedStringManager");
			localString = obj.AddComponent<LocalizedString> ();
			DontDestroyOnLoad (localString);
		}

		// Unlike the other managers, an UnityAdsManager that is found here is not passed to
		// DontDestroyOnLoad; only a newly created one is.
		if (GameObject.Find ("UnityAdsManager") != null) {
			unityAdsManager = GameObject.Find ("UnityAdsManager").GetComponent<ZENRATIAUnityAdsScript> ();
		} else {
			GameObject usObj = new GameObject ("UnityAdsManager");
			unityAdsManager = usObj.AddComponent<ZENRATIAUnityAdsScript> ();
			DontDestroyOnLoad (unityAdsManager);
		}

		if (GameObject.Find ("IAPManager") != null) {
			iapPurchaser = GameObject.Find ("IAPManager").GetComponent<IAPurchaser> ();
			DontDestroyOnLoad (iapPurchaser);
		} else {
			GameObject iapObj = new GameObject ("IAPManager");
			iapPurchaser = iapObj.AddComponent<IAPurchaser> ();
			DontDestroyOnLoad (iapPurchaser);
		}


		// The purchase is stored as an int flag, where 1 means purchased. Any other value,
		// including a missing key, counts as not purchased.
		bHairBandPurchased = (SecuredPlayerPrefs.GetInt ("BetaHairBandPurchased", 0) == 1) ? true : false;

		// Each loop polls until its component reports ready. WaitForSeconds(0) resumes on a later
		// frame, so the binding and sprite lookups below run only after all six components are
		// initialized.
		while (!gameInfo.Initialized) {
			print ("gameInfo is not initialized yet.");
			yield return new WaitForSeconds (0f);
		}

		while (!gameOver.Initialized) {
			print ("gameOver is not initialized yet.");
			yield return new WaitForSeconds (0f);
		}

		while (!killMonster.Initialized) {
			print ("killMonster is not initialized yet.");
			yield return new WaitForSeconds (0f);
		}

		while (!objSprites.Initialized) {
			print ("objSprites is not initialized yet.");
			yield return new WaitForSeconds (0f);
		}

		while (!storySprites.Initialized) {
			print ("storySprites is not initialized yet.");
			yield return new WaitForSeconds (0f);
		}

		while (!charSprites.Initialized) {
			print ("charSprites is not initialized yet.");
			yield return new WaitForSeconds (0f);
		}

		gameOver.BindGameScene ();
		gameOver.HideGameOverPanel ();

		killMonster.BindGameScene ();
		killMonster.HideKillMonsterPanel ();

		sprQuestItem = new Sprite[StoryModeScene.MAX_QUESTITEM_SPRITE];

		infiniteMoveContinueButtonCG = GameObject.Find ("InfiniteMoveContinueButton").GetComponent<CanvasGroup> ();

		currentStageMovesValue = GameObject.Find ("CurrentStageMovesValue").GetComponent<Text> ();
		currentStageMovesValue.text = string.Empty;

		imageTemplate = GameObject.Find ("GameSprites").transform.FindChild ("Alpha").GetComponent<Image> ();

		mapTileImages = new Image[StoryModeScene.MAX_Y, StoryModeScene.MAX_X];
		objImages = new Image[StoryModeScene.MAX_Y, StoryModeScene.MAX_X];
		Transform mapTilesPanelTransform = GameObject.Find ("MapTiles").transform;
		Transform objsPanelTransform = GameObject.Find ("Objs").transform;
		for (int y = 0; y < StoryModeScene.MAX_Y; y++) {
			for (int x = 0; x < StoryModeScene.MAX_X; x++) {
				// Cell (y,x) is placed at (-405.5 + 54x, 307.5 - 54y) in the parent's local space,
				// because SetParent with false keeps these as local values. For example, cell
				// (0,0) lands at (-405.5, 307.5) and cell (15,11) at (188.5, -502.5). Names are
				// zero-padded, so cell (15,11) is called Map1511.
				mapTileImages [y, x] = Instantiate (imageTemplate.gameObject, new Vector3 (-405.0f + 54.0f * x - 0.5f, 308.0f - 54.0f * y - 0.5f, 0.0f), Quaternion.identity).GetComponent<Image> ();
				mapTileImages [y, x].name = "Map" + y.ToString ("D2") + x.ToString ("D2");
				mapTileImages [y, x].transform.SetParent (mapTilesPanelTransform, false);

				objImages [y, x] = Instantiate (imageTemplate.gameObject, new Vector3 (-405.0f + 54.0f * x - 0.5f, 308.0f - 54.0f * y - 0.5f, 0.0f), Quaternion.identity).GetComponent<Image> ();
				objImages [y, x].name = "Obj" + y.ToString ("D2") + x.ToString ("D2");
				objImages [y, x].transform.SetParent (objsPanelTransform, false);
			}
		}

		savePointImage = Instantiate (imageTemplate.gameObject, new Vector3 (-732.5f, 307.5f, 0.0f), Quaternion.identity).GetComponent<Image> ();
		savePointImage.name = "SavePointImage";
		savePointImage.transform.SetParent (GameObject.Find ("GameSprites").transform.FindChild ("SavePoint").transform, false);

		characterImage = Instantiate (imageTemplate.gameObject, new Vector3 (-732.5f, 307.5f, 0.0f), Quaternion.identity).GetComponent<Image> ();
		characterImage.name = "CharacterImage";
		characterImage.transform.SetParent (GameObject.Find ("Character").transform, false);

		// The template is activated only while it is cloned, so the copy comes out active, and it
		// is then deactivated again so the template stays hidden.
		maskImageTemplate = GameObject.Find ("MaskImageTemplate").gameObject;
		maskImageTemplate.SetActive (true);

		characterLowerMaskImageParent = Instantiate (maskImageTemplate, new Vector3 (-732.5f, 307.5f, 0.0f), Quaternion.identity).GetComponent<Image> ();
		characterLowerMaskImageParent.name = "CharacterLowerMaskImage";
		characterLowerMaskImageParent.transform.SetParent (GameObject.Find ("Character").transform, false);
		characterLowerMaskImage = characterLowerMaskImageParent.transform.FindChild ("MaskImage").GetComponent<Image> ();
		characterLowerMaskBGImage = characterLowerMaskImageParent.transform.FindChild ("MaskBGImage").GetComponent<Image> ();

		maskImageTemplate.SetActive (false);

		characterInfiniteImage = Instantiate (imageTemplate.gameObject, new Vector3 (-732.5f, 352.5f, 0.0f), Quaternion.identity).GetComponent<Image> ();
		characterInfiniteImage.name = "CharacterInfiniteImage";
		characterInfiniteImage.transform.SetParent (GameObject.Find ("CharacterInfinite").transform, false);
		characterInfiniteImage.sprite = objSprites.sprAlpha;

		questClearImage = GameObject.Find ("GameSprites").transform.FindChild ("PhaseClearEffect").GetComponent<Image> ();
		questClearPopUpImage = GameObject.Find ("PhaseClearPopUpImage").GetComponent<Image> ();

		questListPanel = new CanvasGroup[6];
		Transform questListParent = GameObject.Find ("LowerInfoPanel").transform.FindChild ("QuestListPanel");
		questListPanel [0] = questListParent.FindChild ("Q1Panel").GetComponent<CanvasGroup> ();
		for (int i = 1; i < 6; i++) {
			// Clones Q1Panel into Q2 to Q6. (i+2)%3 maps i=1..5 to 0,1,2,0,1, which gives x
			// offsets 0, +186, -186, 0, +186. The i<3 test puts Q2 and Q3 at y 26 and Q4 to Q6 at
			// y -43. Every clone starts fully transparent.
			int idxForPosition = (i + 2) % 3;
			questListPanel [i] = Instantiate (questListPanel [0].gameObject, new Vector3 (0.0f + 186.0f * (idxForPosition == 0 ? 0.0f : idxForPosition == 2 ? -1.0f : 1.0f), i < 3 ? 26.0f : -43.0f, 0.0f), Quaternion.identity).GetComponent<CanvasGroup> ();
			questListPanel [i].name = "Q" + (i + 1) + "Panel";
			questListPanel [i].transform.SetParent (questListParent, false);
			questListPanel [i].alpha = 0.0f;
		}

		cgTutorialPanel = GameObject.Find ("TutorialPanel").GetComponent<CanvasGroup> ();
		imgSwipe = cgTutorialPanel.transform.FindChild ("SwipeImage").GetComponent<Image> ();
		imgFinger = cgTutorialPanel.transform.FindChild ("FingerImage").GetComponent<Image> ();

		goScrollSwordBox = questListParent.FindChild ("SwordScrollBox").gameObject;
		goScrollSwordBox.transform.FindChild ("ScrollCountValue").GetComponent<Text> ().text = SecuredPlayerPrefs.GetInt ("ScrollCount", 0).ToString ();
		// The sword counts as available exactly when the purchase flag is set, and that choice
		// selects which sword sprite is shown.
		swordAvaiable = (bHairBandPurchased) ? true : false;
		goScrollSwordBox.transform.FindChild ("SwordImage").GetComponent<Image> ().sprite = (swordAvaiable) ? objSprites.sprSword : objSprites.sprSword00;

		txtGoldBoxCurrentHave = questListParent.FindChild ("GoldCurrentHaveBox").transform.FindChild ("CurrentGoldText").GetComponent<Text> ();
		txtGoldBoxCurrentHave.text = util.GetGold ().ToString ();

		loadingPanel.GetComponent<LoadingScript> ().StopLoadingPanelImmediate ();

		questCompleteBGPanel = GameObject.Find ("PhaseClearBGPanel").GetComponent<CanvasGroup> ();
		questCompleteStarBGImagePanel = questCompleteBGPanel.transform.FindChild ("StageClearStarPanel").FindChild ("StarBGImage").GetComponent<CanvasGroup> ();

		HideQuestClearBGPanel ();

		smoothnessValue = SecuredPlayerPrefs.GetInt ("SmoothnessValue", 3);

		if (bHairBandPurchased) {
			ReArrangeForHairBandUser ();
		}

		// Any stored language other than KO or JP, including a missing key, falls back to EN.
		langCode = (SecuredPlayerPrefs.GetString ("Language", "EN").Equals ("KO")) ? LocalizedString.LANG.KO : ((SecuredPlayerPrefs.GetString ("Language", "EN").Equals ("JP")) ? LocalizedString.LANG.JP : LocalizedString.LANG.EN);
		UpdateLocalizedString ();
		isDifficultyEasy = (SecuredPlayerPrefs.GetInt ("StoryDifficultyEasy", 0) == 1);

		// Set before StartNewGame and before frame animation is enabled, so Update stops returning
		// early from this point on.
		bInitialized = true;

		StartNewGame ();
		bDoFrameAnimation = true;

		yield return null;
	}

	/// <summary>
	/// Re-reads the stored language with the same KO/JP/EN fallback as Initialize, then refreshes
	/// the localized strings and the quest info panel.
	/// </summary>
	public void OnLanguageSettingChanged() {
		langCode = (SecuredPlayerPrefs.GetString ("Language", "EN").Equals ("KO")) ? LocalizedString.LANG.KO : ((SecuredPlayerPrefs.GetString ("Language", "EN").Equals ("JP")) ? LocalizedString.LANG.JP : LocalizedString.LANG.EN);
		UpdateLocalizedString ();
		UpdateQuestInfoPanel ();
	}
}
