/*
 * Drives a pop-up that offers the player three choices: spend a scroll, watch a reward video, or
 * decline. It relays the choice to the GameSceneManager object by SendMessage and then destroys
 * the panel. InitializeCR finds or creates the shared sound and localization managers and works
 * out the game mode from which scene component GameSceneManager carries. It also sets which texts
 * and icons show for that mode and for whether the hair band was bought, and
 * CheckInitializeFinished then fades the panel in and calls ShowRevivalPopUp. Scroll counts and
 * the hair band flag live in SecuredPlayerPrefs, and the shop pop-up this class opens reports back
 * through the OnShopPopUp handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class RevivalPopUpScript : MonoBehaviour {

	enum CURRENT_MODE {
		StoryMode,
		InfiniteMode,
		TimeAttackMode,
		Undefined
	};

	private LocalizedString localString;
	private InfiniteModeScene infiniteModeScene;
	private StoryModeScene storyModeScene;
	private TimeAttackModeScene timeAttackModeScene;
	private GameObject goGameScene;
	private CanvasGroup cgRevivalPopUp;
	private bool bUseScrollFree, bByRetryButton;
	public Text txtScrollCurrentHave, txtAppleMessage, txtPopUpMessage, txtRetryButton;
	public Image[] imgScrollLife;
	public Image[] imgScrollSword;
	public Image imgRewardVideoLife, imgRewardVideoSword;
	public Text txtUseScrollDesctiption, txtWatchVideoAdsDesctiption, txtTimeAttackBonusSecondForScrollButton, txtTimeAttackBonusSecondForRewardVideoButton;
	public Text txtHairBandPR;
	public Image imgHairBandPR;

	private EF efManager;
	private bool bInitialized;
	private bool bHairBandPurchased;
	/// <summary>
	/// Shared by every instance and cleared before each use, so it only ever holds the parameters
	/// of the analytics event being sent.
	/// </summary>
	static Dictionary<string, object> dict = new Dictionary <string, object>();

	public bool ByRetryButton {
		get { return bByRetryButton; }
	}

	public bool Initialized {
		get { return bInitialized; }
		set { bInitialized = value; }
	}

	/// <summary>
	/// When Initialized was already set to true from outside before Start, neither coroutine is
	/// started, so the fade-in and ShowRevivalPopUp do not run from here.
	/// </summary>
	void Start () {
		if (!bInitialized)
			Initialize ();
	}

	/// <summary>
	/// Order matters: StartCoroutine runs InitializeCR synchronously up to its only yield, which
	/// comes after bInitialized is set, so CheckInitializeFinished normally skips its loop and
	/// shows the panel in the same frame.
	/// </summary>
	void Initialize () {
		StartCoroutine(InitializeCR());
		StartCoroutine(CheckInitializeFinished());
	}

	IEnumerator CheckInitializeFinished () {
		// Waiting zero seconds resumes on a later frame, so this polls once per frame until the
		// flag is set.
		while (!Initialized)
			yield return new WaitForSeconds(0.0f);

		cgRevivalPopUp.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(0.5f);
		ShowRevivalPopUp();
	}

	IEnumerator InitializeCR () {

		/*---- EF 사운드 매니저 초기화 ----*/
		if (GameObject.Find ("EFManager") != null) {
			// Reuses an existing EFManager object when one is found, otherwise creates it; either
			// way it is kept across scene loads so later scenes find the same instance.
			efManager = GameObject.Find ("EFManager").GetComponent<EF> ();
			DontDestroyOnLoad (efManager);
		}
		else {
			GameObject goEF = new GameObject ("EFManager");
			efManager = goEF.AddComponent<EF> ();
			DontDestroyOnLoad (efManager);
		}

		// Localized String 초기화
		if (GameObject.Find ("LocalizedStringManager") != null) {
			localString = GameObject.Find ("LocalizedStringManager").GetComponent<LocalizedString> ();
			DontDestroyOnLoad (localString);
		}
		else {
			GameObject goLocalizedStringManager = new GameObject("LocalizedStringManager");
			localString = goLocalizedStringManager.AddComponent<LocalizedString>() as LocalizedString;
			DontDestroyOnLoad(localString);
		}

		// Only the components actually present come back non-null, and later methods tell the game
		// mode apart by which of these references is set.
		infiniteModeScene = GameObject.Find("GameSceneManager").GetComponent<InfiniteModeScene>();
		storyModeScene = GameObject.Find ("GameSceneManager").GetComponent<StoryModeScene> ();
		timeAttackModeScene = GameObject.Find ("GameSceneManager").GetComponent<TimeAttackModeScene>();
		// The CanvasGroup sits on the parent of the RevivalManager object, and every child lookup
		// by name below goes through that parent's transform.
		cgRevivalPopUp = GameObject.Find("RevivalManager").transform.parent.GetComponent<CanvasGroup>();
		goGameScene = GameObject.Find("GameSceneManager");

		// The purchase flag is stored as an int; only the value 1 counts as bought, and a missing
		// key reads as 0.
		bHairBandPurchased = (SecuredPlayerPrefs.GetInt ("BetaHairBandPurchased", 0) == 1) ? true : false; 
		SetScrollLifeAndSwordCountAsHairBandPurchaseOrNot (); // Set Scroll value if Hair Band purchased

		// Shows the stored count followed by the localized postfix, e.g. a count of 3 gives "3"
		// plus that postfix; OnShopPopUpClosed repeats this after a purchase.
		txtScrollCurrentHave.text = SecuredPlayerPrefs.GetInt ("ScrollCount", 0).ToString() + localString.GetLocalizedStringInShopPopUp("SHOP_ITEM_CURRENTHAVE_POSTFIX");
		// Starts in the paid state, with the scroll icon shown and the free label hidden;
		// SetUseScrollToBeFree reverses both.
		cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("FreeButtonText").gameObject.SetActive(false);
		cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("ScrollImage").gameObject.SetActive(true);

		UpdateLocalizedString();

		// Set before the yield so CheckInitializeFinished can proceed without waiting a frame.
		bInitialized = true;

		yield return null;
	}
	private void UpdateLocalizedString () {
		// Japanese uses the font loaded from Fonts/J and every other language the one from
		// Fonts/KE, and that font is applied to every text this pop-up fills in below.
		Font fFont = (localString.GetLangCode() == LocalizedString.LANG.JP) ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");
		cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("FreeButtonText").GetComponent<Text>().font = fFont;
		txtPopUpMessage.font = fFont;
		txtAppleMessage.font = fFont;
		txtRetryButton.font = fFont;
		txtUseScrollDesctiption.font = fFont;
		txtTimeAttackBonusSecondForScrollButton.font = fFont;
		txtWatchVideoAdsDesctiption.font = fFont;
		txtTimeAttackBonusSecondForRewardVideoButton.font = fFont;
		cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("FreeDescriptionText").GetComponent<Text>().font = fFont;
		cgRevivalPopUp.transform.FindChild("RewardVideoButton").FindChild("FreeDescriptionText").GetComponent<Text>().font = fFont;
		txtHairBandPR.font = fFont;

		txtPopUpMessage.text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_MSG");
		txtAppleMessage.text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_APPLE_MSG");
		txtRetryButton.text = localString.GetLocalizedStringInCommon("COMMON_NO");
		txtUseScrollDesctiption.text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_USE_SCROLL");
		// The scroll button advertises 20 bonus seconds and the reward video button 10; the
		// numbers are fixed strings here and only the unit is localized.
		txtTimeAttackBonusSecondForScrollButton.text = "+20" + localString.GetLocalizedStringInRevivalPopUp("REVIVAL_TIMEATTACK_SECOND");
		txtWatchVideoAdsDesctiption.text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_WATCH_ADS");
		txtTimeAttackBonusSecondForRewardVideoButton.text = "+10" + localString.GetLocalizedStringInRevivalPopUp("REVIVAL_TIMEATTACK_SECOND");
		cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("FreeDescriptionText").GetComponent<Text>().text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_USE_SCROLL");
		cgRevivalPopUp.transform.FindChild("RewardVideoButton").FindChild("FreeDescriptionText").GetComponent<Text>().text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_WATCH_ADS");
		// Story mode is checked first, then infinite mode; any other case, including a scene with
		// neither component, gets the time attack message.
		txtHairBandPR.text = (storyModeScene != null) ? localString.GetLocalizedStringInRevivalPopUp ("REVIVAL_HAIRBANDPR_STORY") : 
			(infiniteModeScene != null) ? localString.GetLocalizedStringInRevivalPopUp("REVIVAL_HAIRBANDPR_DUNGEON"): localString.GetLocalizedStringInRevivalPopUp("REVIVAL_HAIRBANDPR_TIMEATTACK");;
	}


	/// <summary>
	/// Runs at initialization and again after a hair band purchase, so each branch sets the
	/// elements it touches explicitly instead of relying on their prior state.
	/// </summary>
	private void SetScrollLifeAndSwordCountAsHairBandPurchaseOrNot () {
		// The PR text's parent holds the hair band advertisement, shown only while the band has
		// not been bought.
		if (bHairBandPurchased) 
			txtHairBandPR.transform.parent.gameObject.SetActive (false);
		else 
			txtHairBandPR.transform.parent.gameObject.SetActive (true);

		// The mode branches are tried in the order infinite, story, time attack; in infinite mode
		// every description text is hidden and the scroll icons stay visible.
		if (infiniteModeScene != null) {
			txtUseScrollDesctiption.gameObject.SetActive(false);
			txtWatchVideoAdsDesctiption.gameObject.SetActive(false);
			txtTimeAttackBonusSecondForScrollButton.gameObject.SetActive (false);
			txtTimeAttackBonusSecondForRewardVideoButton.gameObject.SetActive (false);
			cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("FreeDescriptionText").gameObject.SetActive(false);
			cgRevivalPopUp.transform.FindChild("RewardVideoButton").FindChild("FreeDescriptionText").gameObject.SetActive(false);
			// Elements 3 and 4 of both icon arrays appear only with the hair band, so both arrays
			// need at least five entries in this mode.
			if (!bHairBandPurchased) {
				imgScrollLife [3].gameObject.SetActive (false);
				imgScrollSword [3].gameObject.SetActive (false);
				imgScrollLife [4].gameObject.SetActive (false);
				imgScrollSword [4].gameObject.SetActive (false);
			}
			else {
				imgScrollLife [3].gameObject.SetActive (true);
				imgScrollSword [3].gameObject.SetActive (true);
				imgScrollLife [4].gameObject.SetActive (true);
				imgScrollSword [4].gameObject.SetActive (true);
			}
		}
		else if (storyModeScene != null) {
			// Uses imgScrollLife.Length for both arrays, so imgScrollSword must be at least as
			// long.
			for (int i = 0; i < imgScrollLife.Length; i++) {
				imgScrollLife [i].gameObject.SetActive (false);
				imgScrollSword [i].gameObject.SetActive (false);
			}
			imgRewardVideoLife.gameObject.SetActive (false);
			imgRewardVideoSword.gameObject.SetActive (false);
			txtUseScrollDesctiption.gameObject.SetActive(false);
			txtWatchVideoAdsDesctiption.gameObject.SetActive(false);
			txtTimeAttackBonusSecondForScrollButton.gameObject.SetActive (false);
			txtTimeAttackBonusSecondForRewardVideoButton.gameObject.SetActive (false);
			// Story mode replaces the icons with the free description texts on both buttons.
			cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("FreeDescriptionText").gameObject.SetActive(true);
			cgRevivalPopUp.transform.FindChild("RewardVideoButton").FindChild("FreeDescriptionText").gameObject.SetActive(true);
			
		}
		else if (timeAttackModeScene != null) {
			for (int i = 0; i < imgScrollLife.Length; i++) {
				imgScrollLife [i].gameObject.SetActive (false);
				imgScrollSword [i].gameObject.SetActive (false);
			}
			imgRewardVideoLife.gameObject.SetActive (false);
			imgRewardVideoSword.gameObject.SetActive (false);
			// Time attack shows the description and bonus-second texts instead of the free
			// descriptions.
			txtUseScrollDesctiption.gameObject.SetActive(true);
			txtWatchVideoAdsDesctiption.gameObject.SetActive(true);
			txtTimeAttackBonusSecondForScrollButton.gameObject.SetActive (true);
			txtTimeAttackBonusSecondForRewardVideoButton.gameObject.SetActive (true);
			cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("FreeDescriptionText").gameObject.SetActive(false);
			cgRevivalPopUp.transform.FindChild("RewardVideoButton").FindChild("FreeDescriptionText").gameObject.SetActive(false);

		}
	}
		

	public void OnRetryButtonClicked () {
		efManager.PlayEffect (EF.Effect.Close);

		goGameScene.SendMessage("OnRevivalPopUpRetryButtonClicked");
		DestroyRevivalPopUp();
	}

	/// <summary>
	/// Switches the scroll button to a free offer: afterwards OnUseScrollButtonClicked notifies the
	/// scene without checking or decreasing the stored scroll count.
	/// </summary>
	public void SetUseScrollToBeFree() {
		cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("FreeDescriptionText").GetComponent<Text>().text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_FREE_MSG");
		cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("FreeButtonText").GetComponent<Text>().text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_FREE_BUTTON");

		cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("FreeDescriptionText").gameObject.SetActive(true);
		cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("FreeButtonText").gameObject.SetActive(true);
		cgRevivalPopUp.transform.FindChild("UseScrollButton").FindChild("ScrollImage").gameObject.SetActive(false);

		bUseScrollFree = true;
	}

	/// <summary>
	/// Puts the pop-up into its retry wording and shows the close button; ByRetryButton reports
	/// true from then on.
	/// </summary>
	public void SetOnRetryButtonClickedStatus (int questNumber) {
		cgRevivalPopUp.transform.FindChild("AppleImage").gameObject.SetActive(false);
		// The number is placed between two localized pieces, e.g. questNumber 5 yields the first
		// piece, then "5", then the second.
		txtPopUpMessage.text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_MSG_RETRY1") + questNumber + localString.GetLocalizedStringInRevivalPopUp("REVIVAL_MSG_RETRY2");
		txtRetryButton.text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_NO_BUTTON_RETRY");
		cgRevivalPopUp.transform.FindChild("CloseButton").gameObject.SetActive(true);

		bByRetryButton = true;
	}

	/// <summary>
	/// Returns the label sent with the ScrollUsed analytics event; Main is checked before the three
	/// mode scenes, and "undefined" comes back when none is found.
	/// </summary>
	private string GetUserCurrentGameModeString () {
		string currentMode = "undefined";
		GameObject gameSceneManager = GameObject.Find ("GameSceneManager");
		if (gameSceneManager.GetComponent<Main>() != null) {
			currentMode = "main";
		} else if (gameSceneManager.GetComponent <StoryModeScene>() != null) {
			currentMode = "story";
		} else if (gameSceneManager.GetComponent <InfiniteModeScene>() != null) {
			currentMode = "dungeon";
		} else if (gameSceneManager.GetComponent <TimeAttackModeScene>() != null) {
			currentMode = "timeattack";
		}

		return currentMode;
	}

	public void OnUseScrollButtonClicked () {
		efManager.PlayEffect (EF.Effect.Select);

		// Three outcomes: a free use notifies the scene without touching the count; with fewer
		// than one scroll the shop opens and this pop-up stays so the player can buy and press
		// again; otherwise one scroll is spent.
		if (bUseScrollFree) {
			goGameScene.SendMessage("OnUseScrollButtonClicked");
			DestroyRevivalPopUp();
			return;
		}
		else if (SecuredPlayerPrefs.GetInt ("ScrollCount", 0) < 1) {
			/*---- Shop PopUp ----*/
			StartCoroutine (CallShopPopUp ());
			return;
		}

		/*---- Scroll 사용 수 트래킹 ----*/
		dict.Clear (); 
		// Tags the event with the current mode label.
		dict ["game_mode"] = GetUserCurrentGameModeString (); 
		Analytics.CustomEvent ("ScrollUsed", dict);

		// Decrements the stored count, e.g. 2 becomes 1, and saves it before the scene is notified
		// and the panel destroyed.
		SecuredPlayerPrefs.SetInt ("ScrollCount", SecuredPlayerPrefs.GetInt ("ScrollCount", 0) - 1);

		SecuredPlayerPrefs.Save ();

		goGameScene.SendMessage("OnUseScrollButtonClicked");
		DestroyRevivalPopUp();

		
	}

	public void OnHairBandPRButtonClicked () {
		efManager.PlayEffect (EF.Effect.Select);

		StartCoroutine (CallShopPopUp ());
	}
	
	/// <summary>
	/// Instantiates the shop prefab, waits until the end of the frame, then parents it under the
	/// object named Canvas with worldPositionStays false so it keeps its prefab-local layout.
	/// </summary>
	IEnumerator CallShopPopUp() {
		GameObject shopPopUp = Instantiate (Resources.Load<GameObject>("Prefabs/ShopPopUpPanel").gameObject, new Vector3 (0, 0, 0), Quaternion.identity);
		yield return new WaitForEndOfFrame ();
		shopPopUp.transform.SetParent(GameObject.Find("Canvas").transform, false);
		// Gives the instance the plain prefab name instead of the "(Clone)" suffix Instantiate
		// adds.
		shopPopUp.name = "ShopPopUpPanel";
		shopPopUp.transform.FindChild ("ShopManager").GetComponent<ShopPopUpScript> ().DoShineAnimation (1);
		shopPopUp.transform.FindChild ("ShopManager").GetComponent<ShopPopUpScript> ().DoShineAnimation (2);
	}

	public void OnShopPopUpClosed () {
		// Check and replace Scroll Count if user changed Scroll count by purchasing 
		txtScrollCurrentHave.text = SecuredPlayerPrefs.GetInt ("ScrollCount", 0).ToString() + localString.GetLocalizedStringInShopPopUp("SHOP_ITEM_CURRENTHAVE_POSTFIX");
	}


	public void OnShopPopUpBuyScrollSuccess () {
	}
	public void OnShopPopUpBuyHairBandSuccess () {
		// Re-reads the flag from storage and reapplies the mode layout, which hides the
		// advertisement once the purchase is recorded.
		bHairBandPurchased = (SecuredPlayerPrefs.GetInt ("BetaHairBandPurchased", 0) == 1) ? true : false;
		SetScrollLifeAndSwordCountAsHairBandPurchaseOrNot (); 
	}
	public void OnShopPopUpBuyPortalSuccess () {
	}
	public void OnShopPopUpBuyGoldPack1Success () {
	}
	public void OnShopPopUpBuyGoldPack2Success () {
	}

	public void OnRewardVideoButtonClicked () {
		goGameScene.SendMessage("OnRevivalRewardVideoButtonClicked");
		DestroyRevivalPopUp();
	}

	/// <summary>
	/// Hides first, which also stops the bounce animation when it was running, then destroys the
	/// panel.
	/// </summary>
	public void OnPopUpCloseButtonClicked () {
		efManager.PlayEffect (EF.Effect.Close);

		HideRevivalPopUp();
		DestroyRevivalPopUp();
	}

	/// <summary>
	/// Finds the panel by the exact name RevivalPopUpPanel, so the panel object must carry that
	/// name for any button handler to remove it.
	/// </summary>
	private void DestroyRevivalPopUp () {
		Destroy(GameObject.Find("RevivalPopUpPanel"));
	}

	/// <summary>
	/// Moving to the local origin is what brings the panel into view; HideRevivalPopUp moves it
	/// away again.
	/// </summary>
	public void ShowRevivalPopUp () {
		cgRevivalPopUp.transform.localPosition = new Vector3(0, 0);

        if (!bHairBandPurchased)
            imgHairBandPR.GetComponent<BoingBoing>().RunBoingBoingWithScaledMini();

		/* Check ads is ready first */
		if (GameObject.Find("UnityAdsManager") != null && GameObject.Find("UnityAdsManager").GetComponent<ZENRATIAUnityAdsScript>().IsReady()) {
			cgRevivalPopUp.transform.FindChild("RewardVideoButton").GetComponent<Button>().interactable = true;

			if (storyModeScene != null) {
				cgRevivalPopUp.transform.FindChild ("RewardVideoButton").FindChild ("FreeDescriptionText").gameObject.SetActive(true);
			}
			
		}
		else {
			// Without ads the button is disabled and its description switches to the no-ads text;
			// time attack keeps its watch-ads description visible while the other modes hide it.
			cgRevivalPopUp.transform.FindChild("RewardVideoButton").GetComponent<Button>().interactable = false;
			if (timeAttackModeScene == null)
				txtWatchVideoAdsDesctiption.gameObject.SetActive (false);
			cgRevivalPopUp.transform.FindChild ("RewardVideoButton").FindChild ("DescriptionText").GetComponent<Text>().text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_NO_ADS");

			if (storyModeScene != null) {
				cgRevivalPopUp.transform.FindChild ("RewardVideoButton").FindChild ("FreeDescriptionText").GetComponent<Text>().text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_NO_ADS");

			}
			else if (infiniteModeScene != null) {
				// In infinite mode the Life and Sword reward icons are hidden and the no-ads text
				// takes their place.
				cgRevivalPopUp.transform.FindChild ("RewardVideoButton").FindChild ("Life").gameObject.SetActive(false);
				cgRevivalPopUp.transform.FindChild ("RewardVideoButton").FindChild ("Sword").gameObject.SetActive(false);
				cgRevivalPopUp.transform.FindChild ("RewardVideoButton").FindChild ("FreeDescriptionText").gameObject.SetActive(true);	
				cgRevivalPopUp.transform.FindChild ("RewardVideoButton").FindChild ("FreeDescriptionText").GetComponent<Text>().text = localString.GetLocalizedStringInRevivalPopUp("REVIVAL_NO_ADS");
			}

		}
	}

	/// <summary>
	/// Moves the panel to (-1280, 1280) instead of deactivating it, and stops the bounce started in
	/// ShowRevivalPopUp.
	/// </summary>
	private void HideRevivalPopUp () { 
		cgRevivalPopUp.transform.localPosition = new Vector3(-1280, 1280, 0);

        if (!bHairBandPurchased)
            imgHairBandPR.GetComponent<BoingBoing>().StopBoingBoingScript();
	}
}
