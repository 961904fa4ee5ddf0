/*
 * Builds the infinite-mode scene as one coroutine, then keeps its text and layout in step with the
 * language setting and the map size. Initialize finds or creates the long-lived manager objects,
 * polls until each sub-component reports Initialized, binds those components to the scene, builds
 * the tile and sprite images, and only then calls StartNewGame. UpdateLocalizedString and
 * UpdateQuestInfoPanel read fields that Initialize fills, so they can only run after it has
 * reached that point. InitGameMapDisplay resets every cell to the transparent sprite, then scales
 * and moves the GameSprites container so the used part of the map fills the view.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public partial class InfiniteModeScene : MonoBehaviour {
    /// <summary>
    /// Must be run with StartCoroutine. Each wait loop polls once per frame and has no timeout, so
    /// if a component never sets its flag the scene stays on the loading panel and StartNewGame is
    /// never reached.
    /// </summary>
    private IEnumerator Initialize() {
        HideLowerInfoPanel();
        HideUpperMenuPanel();

        // The loading panel is shown at once so the rest of setup happens behind it.
        loadingPanel = GameObject.Find("LoadingPanel").GetComponent<CanvasGroup>();
        loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();

        // Find-or-create: the first visit creates each manager, and DontDestroyOnLoad keeps it
        // across scene loads. A later visit finds that object by name and reuses it instead of
        // making a second one. The same pattern repeats for each manager below.
        if (GameObject.Find("BGManager") != null) {
            bgManager = GameObject.Find("BGManager").GetComponent<BG>();
            DontDestroyOnLoad(bgManager);
        } else {
            GameObject goBgManager = new GameObject("BGManager");
            bgManager = goBgManager.AddComponent<BG>();
            DontDestroyOnLoad(bgManager);
        }

        if (GameObject.Find("EFManager") != null) {
            efManager = GameObject.Find("EFManager").GetComponent<EF>();
            DontDestroyOnLoad(efManager);
        } else {
            GameObject goEFManager = new GameObject("EFManager");
            efManager = goEFManager.AddComponent<EF>();
            DontDestroyOnLoad(efManager);
        }

        if (GameObject.Find("LocalizedStringManager") != null) {
            localString = GameObject.Find("LocalizedStringManager").GetComponent<LocalizedString>();
            DontDestroyOnLoad(localString);
        } else {
            GameObject goLocalizedString = new GameObject("LocalizedStringManager");
            localString = goLocalizedString.AddComponent<LocalizedString>();
            DontDestroyOnLoad(localString);
        }

        // When the ads object is found, DontDestroyOnLoad is not called on it here, unlike the
        // other found managers.
        if (GameObject.Find("UnityAdsManager") != null) {
            unityAdsManager = GameObject.Find("UnityAdsManager").GetComponent<ZENRATIAUnityAdsScript>();
        } else {
            GameObject goUnityAdsScript = new GameObject("UnityAdsManager");
            unityAdsManager = goUnityAdsScript.AddComponent<ZENRATIAUnityAdsScript>();
            DontDestroyOnLoad(unityAdsManager);
        }

        if (GameObject.Find("IAPManager") != null) {
            iapPurchaser = GameObject.Find("IAPManager").GetComponent<IAPurchaser>();
            DontDestroyOnLoad(iapPurchaser);
        } else {
            GameObject goIAPurchaser = new GameObject("IAPManager");
            iapPurchaser = goIAPurchaser.AddComponent<IAPurchaser>();
            DontDestroyOnLoad(iapPurchaser);
        }

        // The stored int is 1 only after the purchase. Any other value, including the default 0
        // when the key is absent, gives false.
        bHairBandPurchased = (SecuredPlayerPrefs.GetInt("BetaHairBandPurchased", 0) == 1) ? true : false;

        // The waits run in a fixed order, but each one only checks its own flag. A component that
        // finished early simply passes through its loop.
        while (!gameInfo.Initialized) {
            print("gameInfo is not initialized yet.");
            yield return new WaitForSeconds(0f);
        }

        while (!gameOver.Initialized) {
            print("gameOver is not initialized yet.");
            yield return new WaitForSeconds(0f);
        }

        while (!killMonster.Initialized) {
            print("killMonster is not initialized yet.");
            yield return new WaitForSeconds(0f);
        }

        while (!objSprites.Initialized) {
            print("objSprites is not initialized yet.");
            yield return new WaitForSeconds(0f);
        }

        while (!dungeonSprites.Initialized) {
            print("dungeonSprites is not initialized yet.");
            yield return new WaitForSeconds(0f);
        }

        while (!charSprites.Initialized) {
            print("charSprites is not initialized yet.");
            yield return new WaitForSeconds(0f);
        }

        // The menu prefab is created at the origin and moved under Canvas only after the
        // end-of-frame yield. Passing false to SetParent keeps its local layout values.
        GameObject goMenuPanel = Instantiate(Resources.Load<GameObject>("Prefabs/MenuPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity);
        yield return new WaitForEndOfFrame();
        goMenuPanel.transform.SetParent(GameObject.Find("Canvas").transform, false);
        goMenuPanel.name = "MenuPanel";
        menu = goMenuPanel.transform.FindChild("MenuManager").GetComponent<MenuScript>();

        // The menu's own initialization must finish before BindGameScene is called on it below.
        while (!menu.Initialized) {
            print("menu is not initialized yet.");
            yield return new WaitForSeconds(0f);
        }

        // Binding happens before hiding, so each panel is linked to this scene before its hide
        // call runs.
        gameOver.BindGameScene();
        gameOver.HideGameOverPanel();

        killMonster.BindGameScene();
        killMonster.HideKillMonsterPanel();

        menu.BindGameScene();

        // Hiding the menu waits until binding is confirmed, polling the same way as the flags
        // above.
        while (!menu.IsGameSceneBinded) {
            print("menu is not binded yet.");
            yield return new WaitForSeconds(0f);
        }

        menu.HideMenuPanel();

        // The hidden "Alpha" image is the template that is cloned for every tile, object,
        // character and save-point image below.
        imageTemplate = GameObject.Find("GameSprites").transform.FindChild("Alpha").GetComponent<Image>();
        trophyMarkText = GameObject.Find("TrophyMarkText").GetComponent<Text>();
        roomMarkAText = GameObject.Find("RoomMarkAText").GetComponent<Text>();
        roomMarkBText = GameObject.Find("RoomMarkBText").GetComponent<Text>();
        // The marker texts start empty so nothing shows until the game sets them.
        trophyMarkText.text = string.Empty;
        roomMarkAText.text = string.Empty;
        roomMarkBText.text = string.Empty;

        // Both grids are indexed [y, x]. A map tile and an object image share each cell, and they
        // are parented under separate containers.
        mapTileImages = new Image[MAX_Y, MAX_X];
        objImages = new Image[MAX_Y, MAX_X];
        Transform mapTilesParent = GameObject.Find("MapTiles").transform;
        Transform objsParent = GameObject.Find("Objs").transform;
        for (int y = 0; y < MAX_Y; y++) {
            for (int x = 0; x < MAX_X; x++) {
                // The Instantiate position becomes a local offset once SetParent(..., false) runs.
                // Cells sit 54 units apart, with x growing rightward and y growing downward. For
                // example, x=0, y=0 lands at (-405.5, 307.5) and x=1, y=2 lands at (-351.5,
                // 199.5).
                mapTileImages[y, x] = Instantiate(imageTemplate.gameObject, new Vector3(-405 + (54 * x) - 0.5f, 308 - (54 * y) - 0.5f, 0), Quaternion.identity).GetComponent<Image>();
                // D2 zero-pads both indexes, so y=3, x=5 is named "Map0305" and "Obj0305".
                mapTileImages[y, x].name = "Map" + y.ToString("D2") + x.ToString("D2");
                mapTileImages[y, x].transform.SetParent(mapTilesParent, false);
                objImages[y, x] = Instantiate(imageTemplate.gameObject, new Vector3(-405 + (54 * x) - 0.5f, 308 - (54 * y) - 0.5f, 0), Quaternion.identity).GetComponent<Image>();
                objImages[y, x].name = "Obj" + y.ToString("D2") + x.ToString("D2");
                objImages[y, x].transform.SetParent(objsParent, false);
            }
        }

        // Like the tiles, this start position is kept as a local offset under its new parent.
        savePointImage = Instantiate(imageTemplate.gameObject, new Vector3(-732.5f, 307.5f, 0), Quaternion.identity).GetComponent<Image>();
        savePointImage.name = "SavePointImage";
        savePointImage.transform.SetParent(GameObject.Find("GameSprites").transform.FindChild("SavePoint").transform, false);

        characterImage = Instantiate(imageTemplate.gameObject, new Vector3(-732.5f, 307.5f, 0), Quaternion.identity).GetComponent<Image>();
        characterImage.name = "CharacterImage";
        characterImage.transform.SetParent(GameObject.Find("Character").transform, false);

        // The template is switched on so its clone is created active, then switched off again
        // below so the template itself stays hidden.
        maskImageTemplate = GameObject.Find("MaskImageTemplate").gameObject;
        maskImageTemplate.SetActive(true);
        characterLowerMaskImageParent = Instantiate(maskImageTemplate, new Vector3(-732.5f, 307.5f, 0), Quaternion.identity).GetComponent<Image>();
        characterLowerMaskImageParent.name = "CharacterLowerMaskImage";
        characterLowerMaskImageParent.transform.SetParent(GameObject.Find("Character").transform, false);
        characterLowerMaskImage = characterLowerMaskImageParent.transform.FindChild("MaskImage").GetComponent<Image>();
        characterLowerMaskBGImage = characterLowerMaskImageParent.transform.FindChild("MaskBGImage").GetComponent<Image>();
        // The lower-mask clone keeps the active state it was created with, even though the
        // template is now off.
        maskImageTemplate.SetActive(false);

        characterInfiniteImage = Instantiate(imageTemplate.gameObject, new Vector3(-732.5f, 352.5f, 0), Quaternion.identity).GetComponent<Image>();
        characterInfiniteImage.name = "CharacterInfiniteImage";
        characterInfiniteImage.transform.SetParent(GameObject.Find("CharacterInfinite").transform, false);
        characterInfiniteImage.sprite = objSprites.sprAlpha;

        questClearImage = GameObject.Find("GameSprites").transform.FindChild("PhaseClearEffect").GetComponent<Image>();
        // Four copies of the RoomMarkBG object are made. Each background copy is parented before
        // its mark, so the mark is a later sibling and draws on top of it, one unit lower.
        roomMarkABGImage = Instantiate(GameObject.Find("RoomMarkBG").gameObject, new Vector3(-732.5f, 352.5f, 0), Quaternion.identity).GetComponent<Image>();
        roomMarkABGImage.name = "RoomMarkABG";
        roomMarkABGImage.transform.SetParent(GameObject.Find("ExitRoomMark").transform, false);
        roomMarkAImage = Instantiate(GameObject.Find("RoomMarkBG").gameObject, new Vector3(-732.5f, 351.5f, 0), Quaternion.identity).GetComponent<Image>();
        roomMarkAImage.name = "RoomMarkA";
        roomMarkAImage.transform.SetParent(GameObject.Find("ExitRoomMark").transform, false);
        roomMarkBBGImage = Instantiate(GameObject.Find("RoomMarkBG").gameObject, new Vector3(-732.5f, 352.5f, 0), Quaternion.identity).GetComponent<Image>();
        roomMarkBBGImage.name = "RoomMarkBBG";
        roomMarkBBGImage.transform.SetParent(GameObject.Find("ExitRoomMark").transform, false);
        roomMarkBImage = Instantiate(GameObject.Find("RoomMarkBG").gameObject, new Vector3(-732.5f, 351.5f, 0), Quaternion.identity).GetComponent<Image>();
        roomMarkBImage.name = "RoomMarkB";
        roomMarkBImage.transform.SetParent(GameObject.Find("ExitRoomMark").transform, false);

        goblinMarkBGImage = Instantiate(GameObject.Find("RoomMarkBG").gameObject, new Vector3(-732.5f, 352.5f, 0), Quaternion.identity).GetComponent<Image>();
        goblinMarkBGImage.name = "GoblinMarkBG";
        goblinMarkBGImage.transform.SetParent(GameObject.Find("GoblinMark").transform, false);
        goblinMarkBGImage.sprite = dungeonSprites.sprGoblerPopUp;

        // Always three quest panels, named Q1Panel, Q2Panel and Q3Panel. Index 0 holds the room
        // name, and indexes 1 and 2 are re-spritted in ReArrangeForHairBandUser.
        questListPanel = new CanvasGroup[3];

        Transform questListParent = GameObject.Find("LowerInfoPanel").transform.FindChild("QuestListPanel");
        for (int i = 0; i < 3; i++) {
            questListPanel[i] = questListParent.FindChild("Q" + (i + 1).ToString() + "Panel").GetComponent<CanvasGroup>();
        }

        goblinShopPanel = GameObject.Find("GoblinShopPanel").GetComponent<CanvasGroup>();
        afterChooseButtonCG = GameObject.Find("GoblinShopPanel").transform.FindChild("AfterChooseButton").GetComponent<CanvasGroup>();
        afterChooseButtonMapPieceCG = GameObject.Find("GoblinShopPanel").transform.FindChild("AfterChooseButtonMapPiece").GetComponent<CanvasGroup>();
        // Setting alpha to 0 hides both result buttons, and turning off blocksRaycasts stops them
        // from catching taps while hidden.
        afterChooseButtonCG.alpha = 0f;
        afterChooseButtonCG.blocksRaycasts = false;
        afterChooseButtonMapPieceCG.alpha = 0f;
        afterChooseButtonMapPieceCG.blocksRaycasts = false;
        HideGoblinShopPanel();

        treasureAnimationPanel = GameObject.Find("TreasurePanel").GetComponent<CanvasGroup>();
        treasureBoxImage = treasureAnimationPanel.transform.FindChild("TreasureBoxImage").GetComponent<Image>();
        treasureEffectImage1 = treasureAnimationPanel.transform.FindChild("TreasureEffect1").GetComponent<Image>();
        treasureEffectImage2 = treasureAnimationPanel.transform.FindChild("TreasureEffect2").GetComponent<Image>();
        successImage = treasureAnimationPanel.transform.FindChild("SuccessImage").GetComponent<Image>();
        gotTreasureImage = treasureAnimationPanel.transform.FindChild("GotTreasureImage").GetComponent<Image>();
        treasurePanelCloseButton = treasureAnimationPanel.transform.FindChild("TreasurePanelCloseButton").GetComponent<Button>();
        HideTreasureAnimationPanel();

        // Defaults to SMOOTH when no value has been saved.
        smoothnessValue = SecuredPlayerPrefs.GetInt("SmoothnessValue", (int)camScript.SMOOTHNESS.SMOOTH);

        goScrollSwordBox = questListParent.FindChild("SwordScrollBox").gameObject;
        // Shows the saved scroll count, or 0 when none is stored.
        goScrollSwordBox.transform.FindChild("ScrollCountValue").GetComponent<Text>().text = SecuredPlayerPrefs.GetInt("ScrollCount", 0).ToString();

        txtGoldBoxCurrentHave = questListParent.FindChild("GoldCurrentHaveBox").transform.FindChild("CurrentGoldText").GetComponent<Text>();

        // The hair-band layout is applied before the text update and before the first game starts.
        if (bHairBandPurchased) {
            ReArrangeForHairBandUser();
        }

        // This must run after questListPanel, the goblin shop, the treasure panel and successImage
        // are assigned, because it reads all of them.
        UpdateLocalizedString();

        goTreasureRewardsPanel.SetActive(false);

        // The flag is raised before StartNewGame, so code called from there sees the scene as
        // initialized.
        bInitialized = true;

        StartNewGame();

        yield return null;
    }

    /// <summary>
    /// Re-applies the fonts and strings, and rebuilds the room-name line, which combines a
    /// localized prefix with the room name.
    /// </summary>
    public void OnLanguageSettingChanged() {
        UpdateLocalizedString();
        UpdateQuestInfoPanel();
    }

    /// <summary>
    /// Japanese uses the "J" font and every other language uses "KE". Each child name looked up
    /// here must exist, or FindChild returns null and the following GetComponent throws.
    /// </summary>
    private void UpdateLocalizedString() {
        Font FontToApply = (localString.GetLangCode() == (int)LocalizedString.LANG_CODE.JAPANESE) ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");

        questListPanel[0].transform.FindChild("CurrentRoomNameText").GetComponent<Text>().font = FontToApply;

        afterChooseButtonCG.GetComponent<Button>().transform.FindChild("ResultText").GetComponent<Text>().font = FontToApply;

        goblinShopPanel.transform.FindChild("UpperDialogPanel").FindChild("GoblinDialogText").GetComponent<Text>().font = FontToApply;

        afterChooseButtonMapPieceCG.GetComponent<Button>().transform.FindChild("ResultText").GetComponent<Text>().font = FontToApply;

        goblinShopPanel.transform.FindChild("UpperDialogPanel").FindChild("GoblinDialogText").GetComponent<Text>().font = FontToApply;

        treasurePanelCloseButton.transform.FindChild("Text").GetComponent<Text>().font = FontToApply;
        // Line spacing is 1.2 for Japanese and 1.1 otherwise here. In the help lists below it is
        // 1.2 versus 1.0.
        treasurePanelCloseButton.transform.FindChild("Text").GetComponent<Text>().lineSpacing = (localString.GetLangCode() == (int)LocalizedString.LANG_CODE.JAPANESE) ? 1.2f : 1.1f;

        questListPanel[0].transform.parent.FindChild("ModeText").GetComponent<Text>().font = FontToApply;
        goblinShopPanel.transform.FindChild("UpperDialogPanel").FindChild("GoblinNameText").GetComponent<Text>().font = FontToApply;
        goblinShopPanel.transform.FindChild("UpperDialogPanel").FindChild("GoblinDialogText").GetComponent<Text>().font = FontToApply;
        goblinShopPanel.transform.FindChild("LeftButton").FindChild("Text").GetComponent<Text>().font = FontToApply;
        goblinShopPanel.transform.FindChild("RightButton").FindChild("Text").GetComponent<Text>().font = FontToApply;
        goblinShopPanel.transform.FindChild("NopeButton").FindChild("Text").GetComponent<Text>().font = FontToApply;
        successImage.transform.FindChild("SuccessText").GetComponent<Text>().font = FontToApply;

        // Every text in this block is looked up by key in the dungeon-mode string table.
        questListPanel[0].transform.parent.FindChild("ModeText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_TITLE");
        goblinShopPanel.transform.FindChild("UpperDialogPanel").FindChild("GoblinNameText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_NAME");
        goblinShopPanel.transform.FindChild("UpperDialogPanel").FindChild("GoblinDialogText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_MSG");
        goblinShopPanel.transform.FindChild("LeftButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_LEFTPOCKET");
        goblinShopPanel.transform.FindChild("RightButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_RIGHTPOCKET");
        goblinShopPanel.transform.FindChild("NopeButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_NOPE");
        successImage.transform.FindChild("SuccessText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_CLEAR");

        goHelpButton.transform.FindChild("Text").GetComponent<Text>().font = FontToApply;
        goHelpButton.transform.FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_NEED_HELP");
        // Help children L1Text to L8Text map to keys DUNGEON_POPUP_HELP_L1 to L8. The map-piece
        // help below uses L1 to L5 with the DUNGEON_MP_ prefix.
        Transform t = goHelpPanel.transform.FindChild("HelpScrollSnap").FindChild("List").FindChild("Item_01");
        for (int i = 1; i <= 8; i++) {
            t.FindChild("L" + i.ToString() + "Text").GetComponent<Text>().font = FontToApply;
            t.FindChild("L" + i.ToString() + "Text").GetComponent<Text>().lineSpacing = (localString.GetLangCode() == (int)LocalizedString.LANG_CODE.JAPANESE) ? 1.2f : 1f;
            t.FindChild("L" + i.ToString() + "Text").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_POPUP_HELP_L" + i.ToString());
        }

        goMPHelpButton.transform.FindChild("Text").GetComponent<Text>().font = FontToApply;
        goMPHelpButton.transform.FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_MP_NEED_HELP");
        t = goMPHelpPanel.transform.FindChild("HelpScrollSnap").FindChild("List").FindChild("Item_01");
        for (int i = 1; i <= 5; i++) {
            t.FindChild("L" + i.ToString() + "Text").GetComponent<Text>().font = FontToApply;
            t.FindChild("L" + i.ToString() + "Text").GetComponent<Text>().lineSpacing = (localString.GetLangCode() == (int)LocalizedString.LANG_CODE.JAPANESE) ? 1.2f : 1f;
            t.FindChild("L" + i.ToString() + "Text").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_MP_POPUP_HELP_L" + i.ToString());
        }
    }

    /// <summary>
    /// The result is the localized quest prefix, then the room name without its first character,
    /// then "F". For example, a room name of "R12" shows the prefix followed by "12F".
    /// </summary>
    private void UpdateQuestInfoPanel() {
        // Substring(1, Length - 1) throws on an empty roomName, so the name must hold at least one
        // character.
        questListPanel[0].transform.FindChild("CurrentRoomNameText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_QUEST_NUMBER") + gameInfo.roomName.Substring(1, gameInfo.roomName.Length - 1) + "F";
    }

    /// <summary>
    /// Moves the upper menu, the sprites and the lower info panel for the hair-band layout, and
    /// swaps in the life and sword sprites.
    /// </summary>
    private void ReArrangeForHairBandUser() {
        GameObject.Find("UpperMenuPanel").transform.localPosition = new Vector3(0, 0, 0);

        float scale = GameObject.Find("GameSprites").transform.localScale.x;
        // Computes the y value expected for the current scale, 255 + 110 × (scale − 1), and
        // compares it with the actual y after rounding both. This tells whether a half-offset was
        // applied before.
        bool bSameYPosition = (Mathf.Round(255f + 110f * (scale - 1f)) == Mathf.Round(GameObject.Find("GameSprites").transform.localPosition.y));
        bool bYLargerThanPosition = (Mathf.Round(255f + 110f * (scale - 1f)) > Mathf.Round(GameObject.Find("GameSprites").transform.localPosition.y));
        // The base drops to 200 while keeping the same scale term and shift. At scale 1.5 with
        // y=310, the rounded values are equal, so y becomes 255. If y were 283 instead, the
        // expected 310 is larger, so y becomes 200 + 55 − 40.5 = 214.5.
        GameObject.Find("GameSprites").transform.localPosition = new Vector3(GameObject.Find("GameSprites").transform.localPosition.x, ((bHairBandPurchased) ? 200 : 255f) + 110f * (scale - 1f) + 27f * scale * ((bSameYPosition) ? 0 : 1) * ((bYLargerThanPosition) ? -1f : 1f));

        // The help panel is moved the opposite way, so it keeps its place on screen while its
        // parent shifts down by 485.
        GameObject.Find("LowerInfoPanel").transform.localPosition = new Vector3(0, -485, 0);
        GameObject.Find("LowerInfoPanel").transform.FindChild("HelpPanel").localPosition = new Vector3(0, 485, 0);

        // Quest panels 1 and 2 get the life and sword icons, each with its max variant.
        questListPanel[1].transform.FindChild("QuestPanelItem3").GetComponent<Image>().sprite = dungeonSprites.sprLife;
        questListPanel[1].transform.FindChild("QuestPanelItem5").GetComponent<Image>().sprite = dungeonSprites.sprLifeMax;
        questListPanel[2].transform.FindChild("QuestPanelItem3").GetComponent<Image>().sprite = dungeonSprites.sprSword;
        questListPanel[2].transform.FindChild("QuestPanelItem5").GetComponent<Image>().sprite = dungeonSprites.sprSwordMax;

        // Alpha becomes 0 when the hair band is bought and 100/255 otherwise. The panel is only
        // touched if it exists.
        if (GameObject.Find("BannerAdsPanelTest") != null) {
            GameObject.Find("BannerAdsPanelTest").GetComponent<Image>().color = (bHairBandPurchased) ? new Color(1, 1, 1, 0) : new Color(1, 1, 1, 100 / 255f);
        }
    }

    /// <summary>
    /// Must be started as a coroutine. It holds back playback until the BG manager reports it is
    /// initialized, and the track defaults to BG.BGM.Default.
    /// </summary>
    private IEnumerator PlayBGM(BG.BGM bgm = BG.BGM.Default) {
        while (!bgManager.bInitialized) {
            yield return new WaitForSeconds(0f);
        }
        bgManager.PlayBGM(bgm);
    }

    /// <summary>
    /// Clears every map cell and every monster image to sprAlpha, then fits GameSprites to the
    /// occupied map bounds.
    /// </summary>
    private void InitGameMapDisplay() {
        for (int y = 0; y < MAX_Y; y++) {
            for (int x = 0; x < MAX_X; x++) {
                mapTileImages[y, x].sprite = objSprites.sprAlpha;
                objImages[y, x].sprite = objSprites.sprAlpha;
            }
        }

        // Each monster array must hold at least monsterACount, monsterBCount or monsterCCount
        // entries, as matching.
        for (int i = 0; i < gameInfo.monsterACount; i++) {
            monsterAImages[i].sprite = objSprites.sprAlpha;
            monsterALowerMaskImageParent[i].sprite = objSprites.sprAlpha;
            monsterALowerMaskImage[i].sprite = objSprites.sprAlpha;
        }

        for (int i = 0; i < gameInfo.monsterBCount; i++) {
            monsterBImages[i].sprite = objSprites.sprAlpha;
            monsterBLowerMaskImageParent[i].sprite = objSprites.sprAlpha;
            monsterBLowerMaskImage[i].sprite = objSprites.sprAlpha;
        }

        for (int i = 0; i < gameInfo.monsterCCount; i++) {
            monsterCImages[i].sprite = objSprites.sprAlpha;
            monsterCLowerMaskImageParent[i].sprite = objSprites.sprAlpha;
            monsterCLowerMaskImage[i].sprite = objSprites.sprAlpha;
        }

        float widthScale = 1f;
        float heightScale = 1f;

        // The blank margin on the right is (MAX_X − 1) − mapRightIdx, compared with mapLeftIdx on
        // the left. The same comparison is made vertically with top and bottom.
        bool isBlankWidthSame = (gameInfo.mapLeftIdx == (gameInfo.MAX_X - 1) - gameInfo.mapRightIdx);
        bool isBlankHeightSame = (gameInfo.mapTopIdx == (gameInfo.MAX_Y - 1) - gameInfo.mapBottomIdx);
        bool isXSmallToNormalSide = (gameInfo.mapLeftIdx < (gameInfo.MAX_X - 1) - gameInfo.mapRightIdx);
        bool isYSmallToNormalSide = (gameInfo.mapTopIdx < (gameInfo.MAX_Y - 1) - gameInfo.mapBottomIdx);

        // Divides the full size by the size left after removing the smaller margin from both
        // sides, using float division because of the 2f. For example, with MAX_X 15, left 2 and
        // right 11, the right margin is 3, so 15 / (15 − 4) ≈ 1.364.
        widthScale = gameInfo.MAX_X / (gameInfo.MAX_X - ((isXSmallToNormalSide) ? gameInfo.mapLeftIdx : (gameInfo.MAX_X - 1) - gameInfo.mapRightIdx) * 2f);
        heightScale = gameInfo.MAX_Y / (gameInfo.MAX_Y - ((isYSmallToNormalSide) ? gameInfo.mapTopIdx : (gameInfo.MAX_Y - 1) - gameInfo.mapBottomIdx) * 2f);

        // Takes the smaller of the two scales, so the wider dimension still fits.
        bool xIsBigger = (widthScale < heightScale);
        float scaleToApply = (xIsBigger) ? widthScale : heightScale;

        // The scale is capped at 1.8, so a tiny map is not zoomed past that.
        if (scaleToApply > 1.8f) {
            scaleToApply = 1.8f;
        }

        GameObject.Find("GameSprites").transform.localScale = new Vector3(scaleToApply, scaleToApply, 1f);

        // x is 108 + 110 × (s − 1), plus 27 × s when the margins differ, positive if the left
        // margin is smaller. y uses a base of 200 or 255 with the mirrored sign. At s ≈ 1.364 with
        // a smaller left margin, x ≈ 108 + 40.0 + 36.8 = 184.8.
        GameObject.Find("GameSprites").transform.localPosition = new Vector3(108f + 110f * (scaleToApply - 1f) + 27f * scaleToApply * ((isBlankWidthSame) ? 0 : 1) * ((isXSmallToNormalSide) ? 1f : -1f), ((bHairBandPurchased) ? 200f : 255f) + 110f * (scaleToApply - 1f) + 27f * scaleToApply * ((isBlankHeightSame) ? 0 : 1) * ((isYSmallToNormalSide) ? -1f : 1f));
    }
}
