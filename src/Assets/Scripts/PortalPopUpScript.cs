/*
 * Drives the portal pop-up that lets the player spend one stored portal to travel to a chosen map
 * room. Start begins setup, which finds the managers and scene objects, shows the current portal
 * count and localized texts, and then fades the panel in. Whoever opens the pop-up must call
 * SetMapMarkImageAndFloor with the room name before Yes is pressed. Yes opens the shop when no
 * portals are left; otherwise it spends one, saves the target room, logs an analytics event and
 * messages GameSceneManager. The shop callbacks refresh the count label.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;

public class PortalPopUpScript : MonoBehaviour {

    public Text txtPopUpMessage;
    public Image imgMapMark;
    public Text txtFloor;
    public Text txtPortalCurrentHave;
    public Text txtNoButton;
    public Text txtYesButton;

    private LocalizedString localString;
    private Utility util;
    private EF efManager;
    private GameObject goGameScene;
    private CanvasGroup cgPortalPopUp;

    private bool bInitialized = false;
    /// <summary>
    /// Static, so all instances share one dictionary; it is cleared before each event is filled.
    /// </summary>
    private static Dictionary<string, object> dict = new Dictionary<string, object>();

    public bool Initialized
    {
        get { return bInitialized; }
        set { bInitialized = value; }
    }

    /// <summary>
    /// Set by SetMapMarkImageAndFloor and saved as InfiniteRoomName when a portal is spent; it
    /// stays empty if that call never happens.
    /// </summary>
    private string targetRoomName = string.Empty;

	// Use this for initialization
	void Start () {
        // Setup is skipped when the flag has already been set from outside.
        if (!bInitialized)
            Initialize();
    }

    void Initialize ()
    {
        StartCoroutine(InitializeCR());
        StartCoroutine(CheckInitializeFinished());
    }

    /// <summary>
    /// Polls once per frame until setup has finished, then fades the panel in over 0.5 seconds;
    /// InitializeCR sets the flag before its first yield and StartCoroutine runs it up to that
    /// point at once, so the wait normally ends on the first check.
    /// </summary>
    IEnumerator CheckInitializeFinished ()
    {
        while (!Initialized)
        {
            yield return new WaitForSeconds(0f);
        }

        cgPortalPopUp.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(0.5f);
    }

    IEnumerator InitializeCR ()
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

        // UtilManager, PortalManager and GameSceneManager must already exist; PortalManager's
        // parent carries the CanvasGroup used for the fade-in.
        util = GameObject.Find("UtilManager").GetComponent<Utility>();
        cgPortalPopUp = GameObject.Find("PortalManager").transform.parent.GetComponent<CanvasGroup>();
        goGameScene = GameObject.Find("GameSceneManager");

        // Shows the stored count as "X n", with 0 when nothing has been saved.
        txtPortalCurrentHave.text = "X " + SecuredPlayerPrefs.GetInt("PortalCount", 0).ToString();

        UpdateLocalizedString();

        bInitialized = true;

        yield return null;
    }

    void UpdateLocalizedString()
    {
        // Japanese uses the J font and every other language uses KE.
        Font fontInUse = (localString.GetLangCode() == LocalizedString.LANG.JP) ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");

        txtPopUpMessage.font = fontInUse;
        txtNoButton.font = fontInUse;
        txtYesButton.font = fontInUse;

        txtPopUpMessage.text = localString.GetLocalizedStringInPortalPopUp("PORTAL_MSG");
        txtNoButton.text = localString.GetLocalizedStringInCommon("COMMON_NO");
        txtYesButton.text = localString.GetLocalizedStringInPortalPopUp("PORTAL_YESGO");
    }

    /// <summary>
    /// Returns the first match among the main, story, dungeon and time attack scene components on
    /// GameSceneManager, checked in that order, or "undefined" when none is present; the result is
    /// sent as game_mode in the analytics event.
    /// </summary>
    string GetUserCurrentGameModeString()
    {
        string currentMode = "undefined";

        GameObject gameSceneObj = GameObject.Find("GameSceneManager");
        if (gameSceneObj.GetComponent<Main>() != null)
            return "main";
        else if (gameSceneObj.GetComponent<StoryModeScene>() != null)
            return "story";
        else if (gameSceneObj.GetComponent<InfiniteModeScene>() != null)
            return "dungeon";
        else if (gameSceneObj.GetComponent<TimeAttackModeScene>() != null)
            return "timeattack";

        return currentMode;
    }

    public void SetMapMarkImageAndFloor(string clickedRoomName)
    {
        targetRoomName = clickedRoomName;

        MenuScript menuManager = GameObject.Find("MenuManager").GetComponent<MenuScript>();

        // The mark sprite index is the result of util.GetMapMarkPNGName parsed as an integer; the
        // floor label drops the room letter, so "B7" shows "7F" and "C12" shows "12F".
        imgMapMark.sprite = menuManager.sprMapMark[int.Parse(util.GetMapMarkPNGName(clickedRoomName))];
        txtFloor.text = clickedRoomName.Substring(1, clickedRoomName.Length - 1) + "F";
    }

    public void OnNoButtonClicked()
    {
        efManager.PlayEffect(EF.Effect.Close);
        MenuScript menuManager = GameObject.Find("MenuManager").GetComponent<MenuScript>();
        // MenuManager is told that the pop-up closed before the panel is destroyed.
        menuManager.SendMessage("OnPortalPopUpClosed");
        DestroyPortalPopUp();
    }

    public void OnYesButtonClicked()
    {
        efManager.PlayEffect(EF.Effect.Select);

        // With no portals left the pop-up stays open and the shop opens over it; buying a portal
        // there updates the label through OnShopPopUpBuyPortalSuccess.
        if (SecuredPlayerPrefs.GetInt("PortalCount", 0) < 1)
        {
            StartCoroutine(CallShopPopUp());
        }
        else
        {
            // Spends one portal, then writes the target room and an InfiniteStart value of 4 and
            // saves them, so they are stored before GameSceneManager gets the message.
            SecuredPlayerPrefs.SetInt("PortalCount", (SecuredPlayerPrefs.GetInt("PortalCount", 0) - 1)); // decrement Portal

            SecuredPlayerPrefs.SetString("InfiniteRoomName", targetRoomName);
            SecuredPlayerPrefs.SetInt("InfiniteStart", 4);
            SecuredPlayerPrefs.Save();

            // analytics portal used event
            dict.Clear();
            dict["game_mode"] = GetUserCurrentGameModeString();
            dict["room_name"] = targetRoomName;
            Analytics.CustomEvent("PortalUsed", dict);

            goGameScene.SendMessage("OnPortalPopUpYesClicked");
            DestroyPortalPopUp();
        }
    }

    IEnumerator CallShopPopUp()
    {
        GameObject popupObject =
            Instantiate(Resources.Load<GameObject>("Prefabs/ShopPopUpPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity)
            as GameObject;

        yield return new WaitForEndOfFrame();

        popupObject.transform.SetParent(GameObject.Find("Canvas").transform, false);
        popupObject.name = "ShopPopUpPanel";
        popupObject.transform.FindChild("ShopManager").GetComponent<ShopPopUpScript>()
            .DoShineAnimation(3); // portal
    }

    /// <summary>
    /// Reads the count again after the shop closes, since a purchase may have changed it.
    /// </summary>
    public void OnShopPopUpClosed()
    {
        txtPortalCurrentHave.text = "X " + SecuredPlayerPrefs.GetInt("PortalCount", 0).ToString();
    }

    public void OnShopPopUpBuyScrollSuccess()
    {

    }

    public void OnShopPopUpBuyHairBandSuccess()
    {

    }

    public void OnShopPopUpBuyPortalSuccess()
    {
        txtPortalCurrentHave.text = "X " + SecuredPlayerPrefs.GetInt("PortalCount", 0).ToString();
    }

    public void OnShopPopUpBuyGoldPack1Success()
    {
    }

    public void OnShopPopUpBuyGoldPack2Success()
    {

    }

    public void OnPopUpCloseButtonClicked()
    {
        DestroyPortalPopUp();
    }

    /// <summary>
    /// Finds the panel by the name MiniMapScript gives it when opening, so closing depends on that
    /// exact name.
    /// </summary>
    void DestroyPortalPopUp()
    {
        Destroy(GameObject.Find("PortalPopUpPanel"));
    }

    private enum CURRENT_MODE
    {
        Main, InfiniteMode, Undefined
    }
}
