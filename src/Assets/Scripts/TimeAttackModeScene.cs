/*
 * Sets up the time-attack scene: it prepares shared managers, the game-over panel, background
 * music and the mode title. It then handles the Android back key, the menu panel, and the return
 * to the main scene, showing an interstitial ad first unless the hair band was bought. Start
 * launches Initialize, and Update ignores input until Initialize sets bInitialized at its end.
 * Managers are found by GameObject name or created and kept across scene loads, so the scenes
 * share them.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TimeAttackModeScene : MonoBehaviour
{
	/// <summary>
	/// Records what to do once an interstitial closes; Undefined leads to no action.
	/// </summary>
	public enum ActionAfterShowingInterstitial { GoToMainScene = 0, Undefined }

	public AdmobTimeAttackScript myAdmob;
	public GameOverScript gameOver;

	private IAPurchaser iapPurchaser;
	private ZENRATIAUnityAdsScript unityAdsManager;
	private LocalizedString localString;
	private CanvasGroup loadingPanel;
	private BG bgManager;
	private EF efManager;

	private ActionAfterShowingInterstitial actionAfterInterstitial = ActionAfterShowingInterstitial.Undefined;
	private bool bShowInterstitialThisTime;
	private bool bHairBandPurchased;
	private bool bInitialized = false;
	private bool stopDetectGesture = false;
	private bool isMenuPanelShowing = false;
	private int smoothnessValue = 3;

	void Awake()
	{
		// A 0.2 s physics step and vSync switched off for this scene.
		Time.fixedDeltaTime = 0.2f;
		QualitySettings.vSyncCount = 0;
	}

	void Start()
	{
		if (!bInitialized)
			StartCoroutine(Initialize());
	}

	IEnumerator Initialize()
	{
		loadingPanel = GameObject.Find("LoadingPanel").GetComponent<CanvasGroup>();
		loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();

		// Each manager is looked up by name and created if missing; DontDestroyOnLoad on the
		// component keeps its whole GameObject across scene loads. An existing UnityAdsManager is
		// used without calling DontDestroyOnLoad.
		if (GameObject.Find("BGManager") != null) {
			bgManager = GameObject.Find("BGManager").GetComponent<BG>();
			DontDestroyOnLoad(bgManager);
		} else {
			GameObject go = new GameObject("BGManager");
			bgManager = go.AddComponent<BG>();
			DontDestroyOnLoad(bgManager);
		}

		if (GameObject.Find("EFManager") != null) {
			efManager = GameObject.Find("EFManager").GetComponent<EF>();
			DontDestroyOnLoad(efManager);
		} else {
			GameObject go = new GameObject("EFManager");
			efManager = go.AddComponent<EF>();
			DontDestroyOnLoad(efManager);
		}

		if (GameObject.Find("LocalizedStringManager") != null) {
			localString = GameObject.Find("LocalizedStringManager").GetComponent<LocalizedString>();
			DontDestroyOnLoad(localString);
		} else {
			GameObject go = new GameObject("LocalizedStringManager");
			localString = go.AddComponent<LocalizedString>();
			DontDestroyOnLoad(localString);
		}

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

		// A stored 1 marks the hair band as bought; any other value, or none, counts as not bought
		// and enables ads.
		bHairBandPurchased = (SecuredPlayerPrefs.GetInt("BetaHairBandPurchased", 0) == 1) ? true : false;

		// The game-over panel is bound and hidden only after its script reports Initialized.
		while (!gameOver.Initialized) {
			yield return new WaitForSeconds(0f);
		}
		gameOver.BindGameScene();
		gameOver.HideGameOverPanel();

		OnLanguageSettingChanged();
		StartCoroutine(PlayBGM(BG.BGM.Default));
		loadingPanel.GetComponent<LoadingScript>().StopLoadingPanelImmediate();

		bInitialized = true;
		yield return null;
	}

	IEnumerator PlayBGM(BG.BGM bgm)
	{
		// Waits for the BG manager to finish its own setup, then starts the track.
		while (!bgManager.bInitialized) {
			yield return new WaitForSeconds(0f);
		}
		bgManager.PlayBGM(bgm);
	}

	void Update()
	{
		if (!bInitialized)
			return;

		if (Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape)) {
			OnAndroidBackButtonClicked();
		}
	}

	/// <summary>
	/// Checks open UI in a fixed order: common pop-up OK, then menu close, then game-over continue.
	/// With none of them open, it opens the menu.
	/// </summary>
	public void OnAndroidBackButtonClicked()
	{
		if (GameObject.Find("CommonPopUpPanel") != null) {
			GameObject.Find("CommonPopUpPanel").transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().OnOKButtonClicked();
		} else if (GameObject.Find("MenuPanel") != null) {
			GameObject.Find("MenuPanel").transform.FindChild("MenuManager").GetComponent<MenuScript>().OnCloseButtonClicked();
		} else if (gameOver.IsActiveSelf()) {
			gameOver.GameOverContinueButtonClicked();
		} else {
			OnMenuButtonClicked();
		}
	}

	#region menu
	public void OnMenuButtonClicked()
	{
		// Unlike the story scene, this also refuses while gesture detection is stopped.
		if (isMenuPanelShowing || stopDetectGesture)
			return;

		isMenuPanelShowing = true;
		efManager.PlayEffect(EF.Effect.Select);
		loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();
		StartCoroutine(CallMenuPanel("SETTINGS"));
	}

	IEnumerator CallMenuPanel(string defaultPanelName)
	{
		// The panel is attached to Canvas a frame later and named "MenuPanel" for lookup. Binding
		// waits for MenuScript to initialize.
		GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/MenuPanel").gameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
		yield return new WaitForEndOfFrame();

		go.transform.SetParent(GameObject.Find("Canvas").transform, false);
		go.name = "MenuPanel";

		MenuScript ms = go.transform.FindChild("MenuManager").GetComponent<MenuScript>();
		while (!ms.Initialized) {
			yield return new WaitForSeconds(0f);
		}
		ms.BindGameScene();
		ms.ShowMenuPanel(defaultPanelName);

		loadingPanel.GetComponent<LoadingScript>().StopLoadingPanelImmediate();
	}

	public void OnMenuClosed()
	{
		Destroy(GameObject.Find("MenuPanel"));
		isMenuPanelShowing = false;
	}

	public void RefreshSmoothnessValue()
	{
		// the time attack always moves at the default smoothness (the menu's slider is fixed)
		smoothnessValue = 3;
	}

	public void SetStopDetectGesture(bool bStop)
	{
		stopDetectGesture = bStop;
	}
	#endregion

	#region scene change and ads
	public void GoMainScene()
	{
		loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();
		StartCoroutine(LoadScene("Main", 1f));
	}

	IEnumerator LoadScene(string sceneName, float delay)
	{
		// Ad views are torn down only when the hair band is not bought. After the delay the scene
		// loads asynchronously, polled once per frame.
		if (!bHairBandPurchased) {
			myAdmob.HideAndDestroyAll();
		}
		yield return new WaitForSeconds(delay);
		AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
		while (!async.isDone) {
			yield return new WaitForSeconds(0f);
		}
		yield return null;
	}

	public void OnGameOverPanelClosed()
	{
		efManager.PlayEffect(EF.Effect.Select);
		// Players without the hair band see an interstitial, and OnInterstitialAdClosed then leads
		// to the main scene; others go there at once. The action is stored before the ad so the
		// close callback knows what to run.
		bShowInterstitialThisTime = !bHairBandPurchased;
		actionAfterInterstitial = ActionAfterShowingInterstitial.GoToMainScene;
		if (bShowInterstitialThisTime) {
			myAdmob.ShowInterstitial();
		} else {
			DoActionAfterShowingInterstitial();
		}
	}

	public void OnInterstitialAdClosed()
	{
		bShowInterstitialThisTime = false;
		DoActionAfterShowingInterstitial();
	}

	void DoActionAfterShowingInterstitial()
	{
		if (actionAfterInterstitial == ActionAfterShowingInterstitial.GoToMainScene) {
			GoMainScene();
		}
	}
	#endregion

	#region language
	public void OnLanguageSettingChanged()
	{
		Text modeText = GameObject.Find("ModeText").GetComponent<Text>();
		// Japanese uses the J font; every other language uses the KE font.
		modeText.font = (localString.GetLangCode() == LocalizedString.LANG.JP) ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");
		modeText.text = localString.GetLocalizedStringInMainScene("MAIN_TIMEATTACK_BUTTON");
	}
	#endregion
}
