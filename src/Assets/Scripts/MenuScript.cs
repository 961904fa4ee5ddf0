/*
 * Runs the in-game menu overlay for the main screen and three play modes. Awake finds or creates
 * persistent sound, effect and localized-string managers. BindGameScene must then be called: it
 * picks the mode from whichever scene component sits on the scene manager object, sets up the
 * settings controls from saved preferences, and starts coroutines that build the mini-map, trophy
 * and episode panels that mode needs. Those loaders set flags that CheckGameSceneBinded and
 * UpdateLocalizedStringCR poll before touching the panels. Tab buttons switch panels through
 * curPanel, and settings handlers write SecuredPlayerPrefs and pass changes to the current mode's
 * scene component.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;

public class MenuScript : MonoBehaviour
{
    /// <summary>
    /// Set once in BindGameScene, and then used throughout to choose which scene component gets a
    /// call and which panels exist. It stays Undefined if none of the four scene components is
    /// found.
    /// </summary>
    private enum CURRENT_MODE {
        Main, StoryMode, InfiniteMode, TimeAttackMode, Undefined
    }
    /// <summary>
    /// Names the tab panel last shown, so HideCurrentPanel knows which one to close before another
    /// opens.
    /// </summary>
    private enum CURRENT_PANEL {
        Settings, MiniMap, Trophy, Episode, Undefined
    }

    private LocalizedString localString;
    private Utility util;
    private Main mainScene;
    private InfiniteModeScene infiniteModeScene;
    private StoryModeScene storyModeScene;
    private TimeAttackModeScene timeAttackModeScene;

    private GameObject goGameScene;
    /// <summary>
    /// Stays Undefined until BindGameScene runs, so handlers that branch on the mode do nothing
    /// mode-specific before binding.
    /// </summary>
    private CURRENT_MODE curMode = MenuScript.CURRENT_MODE.Undefined;
    private CURRENT_PANEL curPanel = MenuScript.CURRENT_PANEL.Undefined;

    /// <summary>
    /// Local offset given to the selected tab's label, 15 units lower than the zero position
    /// DisableAllArrowImages restores on the other tabs.
    /// </summary>
    private Vector3 selectedTabTextPos = new Vector3 (0f, -15f, 0f);
    /// <summary>
    /// Counts clicks in this session only and is never saved; OnCreditsGetGoldButtonClicked gives
    /// its reward when the count reaches 10.
    /// </summary>
    private int creditClickCount;

    /// <summary>
    /// Guard set by either episode stage handler and cleared in OnEpisodeDialogClosed, so only one
    /// episode dialog can open at a time.
    /// </summary>
    private bool isEpisodeDialogShowing = false;
    public bool IsEpisodeDialogShowing {
        get { return isEpisodeDialogShowing; }
        set { this.isEpisodeDialogShowing = value; }
    }

    /// <summary>
    /// The menu root; its position and alpha are also how IsMenuPanelShowing tells whether the menu
    /// is open.
    /// </summary>
    public CanvasGroup menuPanel;
    public CanvasGroup settingsPanel;
    public CanvasGroup resetPopUpPanel;

    /// <summary>
    /// Set true by the matching loader coroutine as its last step; code that reads a loaded panel's
    /// fields first waits on these flags.
    /// </summary>
    private bool bMiniMapPanelLoaded = false;
    public GameObject goCreditsPanel;
    private bool bTrophyListPanelLoaded = false;
    private bool bEpisodeListPanelLoaded = false;

    // At Mini map panel
    private GameObject miniMapScrollItems;
    private CanvasGroup miniMapPanel;

    // At Trophy Panel.
    private CanvasGroup trophyListPanel;
    /// <summary>
    /// Holds the 31 trophy slots in save-string order; RefreshTrophyListPanelCoroutine replaces
    /// entries in place.
    /// </summary>
    private Image[] trophyImage;

    // At Episode list panel
    private CanvasGroup episodeListPanel;

    // At settings panel
    private Toggle tglRewardGobbler;
    /// <summary>
    /// Stored as an int under "SmoothnessValue"; it is greyed out and disabled in time-attack mode.
    /// </summary>
    private Slider smoothnessSlider;

    // Underneath buttons.
    public Button settingsButton; // call settings panel
    public Button miniMapButton;  // call mini-map panel
    public Button treasureButton; // call trophy panel
    public Button episodeButton;
    private Button settingsGiveUpButton; // change the text and behaviour with the curMode

    // Below are Settings panel button
    private Button settingsEffectButton;
    private Button settingsMusicButton;

    /// <summary>
    /// Sprites swapped onto the effect and music buttons to show the saved on/off state.
    /// </summary>
    public Sprite sprEffectOn;
    public Sprite sprEffectOff;
    public Sprite sprMusicOn;
    public Sprite sprMusicOff;

    private BG bgManager;
    private EF efManager;
    private CharacterSprites charSprites;
    /// <summary>
    /// Index 0 is the empty-slot image, index i+1 is trophy i once collected, and index 32 is used
    /// for slots shown with their treasure map marks.
    /// </summary>
    public Sprite[] sprTrophy;     // TrophyPanel Icons
    public Sprite[] sprMapMark;     // MapMark Icons under each TownFloor Object.
    /// <summary>
    /// Indexed by position: 0 for an opened room, 1 for a room just entered, 2 for a floor room not
    /// yet opened, 3 for opened rooms listed in clearRoomName.
    /// </summary>
    public Sprite[] sprMiniMap;     // Town - Floor - MapMark Clear Images.

    public Sprite sprQuestionGrey;

    /// <summary>
    /// Set only at the end of Awake, after all three managers exist.
    /// </summary>
    private bool bInitialized = false;
    public bool Initialized { get { return bInitialized; } set { bInitialized = value; } }

    /// <summary>
    /// Set by CheckGameSceneBinded once every panel the current mode needs has loaded.
    /// </summary>
    private bool bGameSceneBinded;
    public bool IsGameSceneBinded { get { return bGameSceneBinded; } }

    /// <summary>
    /// Opened rooms whose minimap tile uses sprMiniMap[3] instead of [0]. Entries are a letter plus
    /// an unpadded floor number, matching prefix + key as built in ChangeMiniMapMarkImages, for
    /// example "C13".
    /// </summary>
    private string[] clearRoomName = new string[] {
        "A19", "A20", "A21", "B3", "B15", "B16", "B19", "B21", "C13", "C19", "C20", "C21", "D13", "D18", "D21",
        "E12", "E17", "E19", "E21", "F8", "F10", "F16", "F20", "G7", "G19", "H19", "H20", "I9", "I15", "I16",
        "I18", "I19", "J10", "J15", "J16", "J17", "J19", "K13", "K16", "K19", "L14", "L17", "M19", "P18", "Q13", "Q18"
    };

    /// <summary>
    /// One entry per floor, with index floor-1 and 21 floors. Each letter's position is its
    /// character position in that floor's "MiniMapRoomOpen" string. The lengths add up to 209, the
    /// total used by the progress text. For example, floor 3 is "AB", so room B3 is character 1.
    /// </summary>
    private string[] roomPrefixInEachFloor = new string[] {
        "A", "A", "AB", "AB", "ABC", "ABCDE", "ABCDEFG", "ABCDEFGHI", "ABCDEFGHIJ", "ABCDEFGHIJKL",
        "ABCDEFGHIJKLMNO", "ABCEFGHIJKLMNOPQ", "ABCDEFGHIJKLMNOPQRS", "ABCDEFGHIJKLMNOP", "ABCDEFGHIJKLMNOPQR",
        "ABCDEFGHIJKLMNO", "ABCDEFGHIJKLM", "ABCDEFGHIJKLMNOPQ", "ABCDEFGHIJKLMNO", "ABCDEFGH", "ABCDE"
    };

    /// <summary>
    /// True only when the menu is fully opaque and at x = 0; HideMenuPanel moves it to x = 1280,
    /// which makes this false even if alpha stays 1.
    /// </summary>
    public bool IsMenuPanelShowing() {
        if (menuPanel.alpha == 1) {
            if (menuPanel.transform.localPosition.x == 0f) {
                return true;
            }
        }
        return false;
    }

    // 게임 시작할 때 게임 씬과 상관없이 하나의 매니저를 생성하여 boot.
    private void Awake() {
        // Each manager is looked up by name first, so a copy kept from an earlier scene is reused
        // instead of duplicated. DontDestroyOnLoad keeps its object across scene loads.
        if( GameObject.Find("BGManager") != null)
        {
            bgManager = GameObject.Find("BGManager").GetComponent<BG>();
            DontDestroyOnLoad(bgManager);
        }
        else
        {
            GameObject BGObj = new GameObject("BGManager");
            bgManager = BGObj.AddComponent<BG>();
            DontDestroyOnLoad(bgManager);
        }

        if( GameObject.Find("EFManager") != null)
        {
            efManager = GameObject.Find("EFManager").GetComponent<EF>();
            DontDestroyOnLoad(efManager);
        }
        else
        {
            GameObject EFObj = new GameObject("EFManager");
            efManager = EFObj.AddComponent<EF>();
            DontDestroyOnLoad(efManager);
        }

        if ( GameObject.Find("LocalizedStringManager") != null)
        {
            localString = GameObject.Find("LocalizedStringManager").GetComponent<LocalizedString>();
            DontDestroyOnLoad(localString);
        }
        else
        {
            GameObject LSObj = new GameObject("LocalizedStringManager");
            localString = LSObj.AddComponent<LocalizedString>();
            DontDestroyOnLoad(localString);
        }

        // Signals to outside callers that the managers are ready; BindGameScene depends on them,
        // for example through UpdateLocalizedString.
        bInitialized = true;
    }

    // Use this for initialization
    public void BindGameScene () {
        // Wires this menu to the loaded scene. Every object below is found by name, so these
        // objects must be active and present when it runs.
        util = GameObject.Find("UtilManager").GetComponent<Utility>();

        // Only one of these four components is expected on the scene manager; the first non-null
        // one in the order below decides curMode.
        mainScene = GameObject.Find("GameSceneManager").GetComponent<Main>();
        infiniteModeScene = GameObject.Find("GameSceneManager").GetComponent<InfiniteModeScene>();
        storyModeScene = GameObject.Find("GameSceneManager").GetComponent<StoryModeScene>();
        timeAttackModeScene = GameObject.Find("GameSceneManager").GetComponent<TimeAttackModeScene>();
        charSprites = GameObject.Find("CharacterSpriteManager").GetComponent<CharacterSprites>();

        if(mainScene != null)
        {
            curMode = MenuScript.CURRENT_MODE.Main;
        }
        else if(infiniteModeScene != null)
        {
            curMode = MenuScript.CURRENT_MODE.InfiniteMode;
        }
        else if (storyModeScene != null)
        {
            curMode = MenuScript.CURRENT_MODE.StoryMode;
        }
        else if (timeAttackModeScene != null)
        {
            curMode = MenuScript.CURRENT_MODE.TimeAttackMode;
        }

        goGameScene = GameObject.Find("GameSceneManager") as GameObject;

        // FindChild matches exact child names, so renaming these children in the settings prefab
        // breaks this lookup.
        settingsGiveUpButton = settingsPanel.transform.FindChild("GiveUpButton").GetComponent<Button>();
        settingsEffectButton = settingsPanel.transform.FindChild("EffectOnOffButton").GetComponent<Button>();
        settingsMusicButton = settingsPanel.transform.FindChild("MusicOnOffButton").GetComponent<Button>();
        smoothnessSlider = settingsPanel.transform.FindChild("SmoothnessSlider").GetComponent<Slider>();
        tglRewardGobbler = settingsPanel.transform.FindChild("RewardGobblerToggle").GetComponent<Toggle>();
        // Missing key defaults to 1, so the reward toggle starts on for a new save.
        tglRewardGobbler.isOn = (SecuredPlayerPrefs.GetInt("ShowRewardGobbler", 1) == 1);

        // Time attack locks the movement-smoothness control: its labels and slider parts are
        // tinted mid grey and the slider stops taking input. The other modes reset them to white,
        // because the same panel is reused.
        if(curMode == MenuScript.CURRENT_MODE.TimeAttackMode)
        {
            settingsPanel.transform.FindChild("MoveText").GetComponent<Text>().color = new Color(0.5019608f, 0.5019608f, 0.5019608f);
            settingsPanel.transform.FindChild("RoughText").GetComponent<Text>().color = new Color(0.5019608f, 0.5019608f, 0.5019608f);
            settingsPanel.transform.FindChild("SmoothText").GetComponent<Text>().color = new Color(0.5019608f, 0.5019608f, 0.5019608f);

            smoothnessSlider.transform.FindChild("Background").GetComponent<Image>().color = new Color(0.5019608f, 0.5019608f, 0.5019608f);
            smoothnessSlider.transform.FindChild("Fill Area").FindChild("Fill").GetComponent<Image>().color = new Color(0.5019608f, 0.5019608f, 0.5019608f);
            smoothnessSlider.transform.FindChild("Handle Slide Area").FindChild("Handle").GetComponent<Image>().color = new Color(0.5019608f, 0.5019608f, 0.5019608f);

            smoothnessSlider.enabled = false;
        }
        else
        {
            settingsPanel.transform.FindChild("MoveText").GetComponent<Text>().color = Color.white;
            settingsPanel.transform.FindChild("RoughText").GetComponent<Text>().color = Color.white;
            settingsPanel.transform.FindChild("SmoothText").GetComponent<Text>().color = Color.white;

            smoothnessSlider.transform.FindChild("Background").GetComponent<Image>().color = Color.white;
            smoothnessSlider.transform.FindChild("Fill Area").FindChild("Fill").GetComponent<Image>().color = Color.white;
            smoothnessSlider.transform.FindChild("Handle Slide Area").FindChild("Handle").GetComponent<Image>().color = Color.white;

            smoothnessSlider.enabled = true;
        }

        // Both audio flags default to 1 (on) when never saved, so a fresh install shows the "on"
        // sprites.
        bool isEffectOn = (SecuredPlayerPrefs.GetInt("EffectOn", 1) == 1);
        if (isEffectOn) {
            settingsEffectButton.GetComponent<Image>().sprite = sprEffectOn;
        } else {
            settingsEffectButton.GetComponent<Image>().sprite = sprEffectOff;
        }

        bool isMusicOn = (SecuredPlayerPrefs.GetInt("MusicOn", 1) == 1);
        if (isMusicOn) {
            settingsMusicButton.GetComponent<Image>().sprite = sprMusicOn;
        } else {
            settingsMusicButton.GetComponent<Image>().sprite = sprMusicOff;
        }

        // Both panels start hidden; ShowMenuPanel later opens settings as the default tab.
        HideResetPopUpPanel();
        HideSettingsPanel();

        // Sets the settings-panel fonts and texts now. The parts inside lazily loaded panels are
        // filled in later by the coroutine it starts.
        UpdateLocalizedString();

        // Each mode loads only the panels it shows. The main screen hides the give-up button;
        // story mode hides the map and trophy tabs; time attack hides all three extra tabs. The
        // loaders re-enable their own tab button when done.
        if (curMode == MenuScript.CURRENT_MODE.Main)
        {
            settingsGiveUpButton.gameObject.SetActive(false);
            StartCoroutine(LoadMiniMapPanelCR());
            StartCoroutine(LoadTrophyListPanelCR());
            StartCoroutine(LoadEpisodeListPanelCR());
        }
        else if (curMode == MenuScript.CURRENT_MODE.InfiniteMode)
        {
            StartCoroutine(LoadMiniMapPanelCR());
            StartCoroutine(LoadTrophyListPanelCR());
            StartCoroutine(LoadEpisodeListPanelCR());
        }
        else if (curMode == MenuScript.CURRENT_MODE.StoryMode)
        {
            StartCoroutine(LoadEpisodeListPanelCR());
            miniMapButton.gameObject.SetActive(false);
            treasureButton.gameObject.SetActive(false);
        }
        else if (curMode == MenuScript.CURRENT_MODE.TimeAttackMode)
        {
            miniMapButton.gameObject.SetActive(false);
            treasureButton.gameObject.SetActive(false);
            episodeButton.gameObject.SetActive(false);
        }

        // Must start after the loaders so it can wait on the same flags they set.
        StartCoroutine(CheckGameSceneBinded());
    }

    /// <summary>
    /// Polls each frame until the panels this mode loads report ready, then marks the scene as
    /// bound. In time attack no panel is loaded, so it finishes on the first step without waiting.
    /// </summary>
    IEnumerator CheckGameSceneBinded() {
        if (curMode == CURRENT_MODE.Main || curMode == CURRENT_MODE.InfiniteMode) {
            while (!bMiniMapPanelLoaded) {
                yield return new WaitForSeconds(0f);
            }
            while (!bTrophyListPanelLoaded) {
                yield return new WaitForSeconds(0f);
            }
        }

        if (curMode == CURRENT_MODE.Main || curMode == CURRENT_MODE.InfiniteMode || curMode == CURRENT_MODE.StoryMode) {
            while (!bEpisodeListPanelLoaded) {
                yield return new WaitForSeconds(0f);
            }
        }

        this.bGameSceneBinded = true;
    }

    /// <summary>
    /// Builds the mini-map panel from a Resources prefab over two frames. It reparents under the
    /// active object named "MenuPanel" and renames it to drop the "(Clone)" suffix, so the name
    /// lookup under menuPanel can find it.
    /// </summary>
    IEnumerator LoadMiniMapPanelCR() {
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/MiniMapPanel").gameObject, new Vector3(0,0,0), Quaternion.identity);
        yield return new WaitForEndOfFrame();
        obj.transform.SetParent(GameObject.Find("MenuPanel").transform, false);
        obj.name = "MiniMapPanel";
        yield return new WaitForEndOfFrame();

        // Looked up through menuPanel rather than obj, so menuPanel must be the same object
        // GameObject.Find("MenuPanel") returned above.
        miniMapPanel = menuPanel.transform.FindChild("MiniMapPanel").GetComponent<CanvasGroup>();

        // Item_01 is the scroll content holding every room tile; its parent is the scrolled list
        // that ShowMiniMapPanel repositions by floor.
        miniMapScrollItems = miniMapPanel.transform.FindChild("MapPanel").FindChild("MiniMapScrollSnap").
            FindChild("List").FindChild("Item_01").gameObject;
        Transform scrollItemParent = miniMapScrollItems.transform.parent;
        // Starts scrolled to -219, the same offset ShowMiniMapPanel uses for floors 1 to 6.
        scrollItemParent.transform.localPosition = new Vector3(0f, -219f);

        // Needs miniMapScrollItems, so these two calls must come after the lookup above.
        ChangeMiniMapMarkImages();
        RefreshPortalCurrentHave();

        miniMapButton.gameObject.SetActive(true);
        // The panel loads hidden; its tab button is enabled first so the player can open it later.
        this.HideMiniMapPanel();
        bMiniMapPanelLoaded = true;
    }

    /// <summary>
    /// Builds the trophy grid from the "GotTrophy" save string: one character per trophy, 0 shows
    /// an empty slot, 1 shows trophy i's icon, and any other digit shows a map slot with two room
    /// marks.
    /// </summary>
    IEnumerator LoadTrophyListPanelCR()  {
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/TrophyListPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity);
        yield return new WaitForEndOfFrame();
        obj.transform.SetParent(GameObject.Find("MenuPanel").transform, false);
        obj.name = "TrophyListPanel";
        yield return new WaitForEndOfFrame();

        trophyListPanel = menuPanel.transform.FindChild("TrophyListPanel").GetComponent<CanvasGroup>();
        // Fixed at 31 slots; the save string must have at least 31 characters, or Substring throws
        // in the loop below.
        trophyImage = new Image[31];
        GameObject trophyImageTemplate = trophyListPanel.transform.FindChild("TrophyImageTemplate").gameObject;
        GameObject trophyMapImageTemplate = trophyListPanel.transform.FindChild("TrophyMapImageTemplate").gameObject;
        Transform parent = trophyListPanel.transform.FindChild("TrophyImages").transform;

        int gotTrophyCount = 0;
        string gotTrophyStr = SecuredPlayerPrefs.GetString("GotTrophy", "0000000000000000000000000000000");   // default : 31 trophies
        for (int i = 0; i < 31; i++)
        {
            // Grid of 4 columns with 160 units between columns and 105 between rows, starting at
            // (-240, 333). For example, i = 5 is column 1, row 1, at (-80, 228); trophy 31 (i =
            // 30) lands in row 7.
            float posx = -240 + (160 * (i % 4));
            float posy = 333 - (105 * (i / 4));
            // Int32.Parse throws on any non-digit character in the save string.
            int gotTrophy = Int32.Parse(gotTrophyStr.Substring(i, 1));

            if (gotTrophy == 0) // 획득하지 못한 트로피이면 비어 있는걸 보여줌
            {
                trophyImage[i] = Instantiate(trophyImageTemplate,
                    new Vector3(posx, posy), Quaternion.identity).GetComponent<Image>();
                trophyImage[i].sprite = sprTrophy[0];
            }
            else if (gotTrophy == 1)    // 획득한 트로피이면 획득된 것을 보여줌
            {
                gotTrophyCount++;
                trophyImage[i] = Instantiate(trophyImageTemplate,
                    new Vector3(posx, posy), Quaternion.identity).GetComponent<Image>();
                trophyImage[i].sprite = sprTrophy[i + 1];
            }
            else    // 획득한 보물 상자 이면, 보물 상자의 위치에 표시
            {
                trophyImage[i] = Instantiate(trophyMapImageTemplate,
                    new Vector3(posx, posy), Quaternion.identity).GetComponent<Image>();
                trophyImage[i].sprite = sprTrophy[32];

                string mapARoomName = string.Empty;
                string mapBRoomName = string.Empty;
                // The trophy id passed on is "tr" plus the 1-based index, for example "tr7" for i
                // = 6. The two room names come back through the ref arguments.
                util.GetLastRoomABToFindTreasure("tr" + (i + 1).ToString(), ref mapARoomName, ref mapBRoomName);
                // GetMapMarkPNGName must return a numeric string, because it is parsed as an index
                // into sprMapMark.
                trophyImage[i].transform.FindChild("MapAImage").GetComponent<Image>().sprite = sprMapMark[Int32.Parse(util.GetMapMarkPNGName(mapARoomName))];
                trophyImage[i].transform.FindChild("MapBImage").GetComponent<Image>().sprite = sprMapMark[Int32.Parse(util.GetMapMarkPNGName(mapBRoomName))];
            }

            // Named with a two-digit 1-based suffix, for example "TrophyImage07", so each slot can
            // be found by name.
            trophyImage[i].name = "TrophyImage" + (i + 1).ToString("D2");
            trophyImage[i].transform.SetParent(parent, false);
        }

        // The ratio counts only character 1; map slots are left out of the collected count.
        trophyListPanel.transform.FindChild("RatioText").GetComponent<Text>().text = " (" + gotTrophyCount.ToString() + "/31)";

        // The templates stay in the prefab as clone sources; RefreshTrophyListPanelCoroutine turns
        // the map template on again briefly to clone from it.
        trophyImageTemplate.SetActive(false);
        trophyMapImageTemplate.SetActive(false);

        treasureButton.gameObject.SetActive(true);
        this.HideTrophyListPanel();
        bTrophyListPanelLoaded = true;
    }

    /// <summary>
    /// Builds the episode panel over two frames the same way as the other loaders. It then fills
    /// story slots from per-stage best-move records and dungeon slots from the count of unlocked
    /// episodes.
    /// </summary>
    IEnumerator LoadEpisodeListPanelCR() {
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/EpisodeListPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity);
        yield return new WaitForEndOfFrame();
        obj.transform.SetParent(GameObject.Find("MenuPanel").transform, false);
        obj.name = "EpisodeListPanel";
        yield return new WaitForEndOfFrame();

        episodeListPanel = menuPanel.transform.FindChild("EpisodeListPanel").GetComponent<CanvasGroup>();

        // Numbers 4 rows of 7 slots as stages 1 to 28, with 10 levels per chapter. Stage 28 works
        // out to chapter 3 level 8, so the outer loop is ended by setting i = 4, which leaves 27
        // stages and 6 used slots in the last row.
        for (int i = 0; i < 4; i++) // 4 lines
        {
            for (int j = 1; j <= 7; j++) // 7 slots for each line
            {
                // Example: stage 15 gives ch = 14 / 10 + 1 = 2 and lv = 15 - 10 = 5, so the keys
                // read are "BestMovesC02L05" and "BestMovesC02L05Easy".
                int stageNum = i * 7 + j;
                int ch = (stageNum - 1) / 10 + 1;
                int lv = stageNum - (ch - 1) * 10;
                if (ch == 3 && lv == 8) {
                    i = 4;
                    break;
                }
                string chStr = "BestMovesC" + ch.ToString("D2") + "L" + lv.ToString("D2");
                string chStrEasy = chStr + "Easy";
                // -1 is the "never cleared" default; clearing either difficulty shows the stage.
                int bestMoves = SecuredPlayerPrefs.GetInt(chStr, -1);
                int bestMovesEasy = SecuredPlayerPrefs.GetInt(chStrEasy, -1);
                // Stages not yet played show the grey question sprite, and their Button component
                // is turned off so they can't be clicked.
                if (bestMoves == -1 && bestMovesEasy == -1) {
                    episodeListPanel.transform.FindChild("StoryModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                        GetComponent<Image>().sprite = sprQuestionGrey;
                    episodeListPanel.transform.FindChild("StoryModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                        GetComponent<Button>().enabled = false;
                }
                else
                {
                    episodeListPanel.transform.FindChild("StoryModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                        GetComponent<Image>().sprite = charSprites.GetNPCSpriteByNPCIdx(GetEpisodePanelStoryModeSpriteIdx(stageNum));
                }
                episodeListPanel.transform.FindChild("StoryModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                    FindChild("Text").GetComponent<Text>().text = stageNum.ToString();
            }
        }

        // Only the number of '1' characters counts, not their positions; that many dungeon slots
        // open from slot 1 onward. For example, "1010000000000000" opens episodes 1 and 2.
        string gotEpisodeStr = SecuredPlayerPrefs.GetString("GotEpisode", "0000000000000000");
        int unlockedEpisodeCount = 0;
        for (int i = 0; i < gotEpisodeStr.Length; i++)
        {
            if (gotEpisodeStr.Substring(i, 1).Equals("1"))
            {
                unlockedEpisodeCount++;
            }
        }

        // episodeCurrent goes up before it is used below, so slot labels and sprite lookups are
        // 1-based.
        int episodeCurrent = 0;
        for (int i = 0; i < 3; i++)
        {
            for (int j = 1; j <= 7; j++)
            {
                bool bEpisodeOpened = (episodeCurrent < unlockedEpisodeCount);
                episodeCurrent++;
                if (!bEpisodeOpened)
                {
                    episodeListPanel.transform.FindChild("DungeonModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                        GetComponent<Image>().sprite = sprQuestionGrey;
                    episodeListPanel.transform.FindChild("DungeonModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                        GetComponent<Button>().enabled = false;
                }
                else
                {
                    episodeListPanel.transform.FindChild("DungeonModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                        GetComponent<Image>().sprite = charSprites.GetNPCSpriteByNPCIdx(GetEpisodePanelDungeonModeSpriteIdx(episodeCurrent));
                }
                episodeListPanel.transform.FindChild("DungeonModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                    FindChild("Text").GetComponent<Text>().text = episodeCurrent.ToString();

                // Ends the third row after its second slot; with i = 2 being the last outer pass,
                // this caps the list at 7 + 7 + 2 = 16 episodes.
                if (i == 2 && j == 2) {
                    break;
                }
            }
        }

        // Story mode hides the mini-map tab, so the episode tab moves into its place.
        if (curMode == MenuScript.CURRENT_MODE.StoryMode)
        {
            episodeButton.transform.localPosition = miniMapButton.transform.localPosition;
        }

        episodeButton.gameObject.SetActive(true);
        this.HideEpisodeListPanel();
        bEpisodeListPanelLoaded = true;
    }

    /// <summary>
    /// Maps a story stage number to an NPC sprite index for CharacterSprites. Stages outside 1 to
    /// 27 return -1.
    /// </summary>
    private int GetEpisodePanelStoryModeSpriteIdx(int stageNum)
    {
        int retVal = -1;
        switch (stageNum)
        {
            case 1: retVal = 0; break;
            case 2: retVal = 0; break;
            case 3: retVal = 1; break;
            case 4: retVal = 2; break;
            case 5: retVal = 3; break;
            case 6: retVal = 4; break;
            case 7: retVal = 5; break;
            case 8: retVal = 1; break;
            case 9: retVal = 3; break;
            case 10: retVal = 6; break;
            case 11: retVal = 5; break;
            case 12: retVal = 6; break;
            case 13: retVal = 5; break;
            case 14: retVal = 6; break;
            case 15: retVal = 7; break;
            case 16: retVal = 5; break;
            case 17: retVal = 6; break;
            case 18: retVal = 6; break;
            case 19: retVal = 5; break;
            case 20: retVal = 8; break;
            case 21: retVal = 5; break;
            case 22: retVal = 9; break;
            case 23: retVal = 3; break;
            case 24: retVal = 5; break;
            case 25: retVal = 9; break;
            case 26: retVal = 7; break;
            case 27: retVal = 8; break;
        }

        return retVal;
    }

    /// <summary>
    /// Maps a dungeon episode number to an NPC sprite index. Numbers outside 1 to 16 return -1.
    /// </summary>
    private int GetEpisodePanelDungeonModeSpriteIdx(int epNum)
    {
        int retVal = -1;
        switch (epNum)
        {
            case 1: retVal = 3; break;
            case 2: retVal = 10; break;
            case 3: retVal = 9; break;
            case 4: retVal = 7; break;
            case 5: retVal = 7; break;
            case 6: retVal = 9; break;
            case 7: retVal = 3; break;
            case 8: retVal = 11; break;
            case 9: retVal = 0; break;
            case 10: retVal = 11; break;
            case 11: retVal = 7; break;
            case 12: retVal = 1; break;
            case 13: retVal = 12; break;
            case 14: retVal = 9; break;
            case 15: retVal = 7; break;
            case 16: retVal = 13; break;
        }

        return retVal;
    }

    /// <summary>
    /// Gives a resource path string for each story stage. Unlisted stage numbers return an empty
    /// string.
    /// </summary>
    private string GetEpisodePanelStoryModeSpriteName(int stageNum) {
        string retVal = string.Empty;
        switch (stageNum) {
            case 1: retVal = "NPC/npc_priest"; break;
            case 2: retVal = "NPC/npc_priest"; break;
            case 3: retVal = "NPC/npc_apple"; break;
            case 4: retVal = "NPC/npc_girl"; break;
            case 5: retVal = "NPC/npc_knight"; break;
            case 6: retVal = "NPC/npc_girl_dead"; break;
            case 7: retVal = "NPC/npc_master"; break;
            case 8: retVal = "NPC/npc_apple"; break;
            case 9: retVal = "NPC/npc_knight"; break;
            case 10: retVal = "Dungeon/mon_b_goblin01"; break;
            case 11: retVal = "NPC/npc_master"; break;
            case 12: retVal = "Dungeon/mon_b_goblin01"; break;
            case 13: retVal = "NPC/npc_master"; break;
            case 14: retVal = "Dungeon/mon_b_goblin01"; break;
            case 15: retVal = "NPC/npc_demon"; break;
            case 16: retVal = "NPC/npc_master"; break;
            case 17: retVal = "Dungeon/mon_b_goblin01"; break;
            case 18: retVal = "Dungeon/mon_b_goblin01"; break;
            case 19: retVal = "NPC/npc_master"; break;
            case 20: retVal = "Sprites/hero01"; break;
            case 21: retVal = "NPC/npc_master"; break;
            case 22: retVal = "NPC/npc_princess"; break;
            case 23: retVal = "NPC/npc_knight"; break;
            case 24: retVal = "NPC/npc_master"; break;
            case 25: retVal = "NPC/npc_princess"; break;
            case 26: retVal = "NPC/npc_demon"; break;
            case 27: retVal = "Sprites/hero01"; break;
        }

        return retVal;
    }

    /// <summary>
    /// Gives a resource path string for each dungeon episode. Unlisted episode numbers return an
    /// empty string.
    /// </summary>
    private string GetEpisodePanelDungeonModeSpriteName(int epNum) {
        string retVal = string.Empty;
        switch (epNum) {
            case 1: retVal = "NPC/npc_knight"; break;
            case 2: retVal = "Dungeon/shop_goblin02"; break;
            case 3: retVal = "NPC/npc_princess"; break;
            case 4: retVal = "NPC/npc_demon"; break;
            case 5: retVal = "NPC/npc_demon"; break;
            case 6: retVal = "NPC/npc_princess"; break;
            case 7: retVal = "NPC/npc_knight"; break;
            case 8: retVal = "NPC/npc_king"; break;
            case 9: retVal = "NPC/npc_priest"; break;
            case 10: retVal = "NPC/npc_king"; break;
            case 11: retVal = "NPC/npc_demon"; break;
            case 12: retVal = "NPC/npc_apple"; break;
            case 13: retVal = "NPC/npc_creature"; break;
            case 14: retVal = "NPC/npc_princess"; break;
            case 15: retVal = "NPC/npc_demon"; break;
            case 16: retVal = "NPC/npc_master_no"; break;
        }

        return retVal;
    }

    /// <summary>
    /// Turns the menu root on before starting the coroutine; the coroutine turns it off again when
    /// it finishes.
    /// </summary>
    public void RefreshTrophyListPanel () {
        menuPanel.gameObject.SetActive(true);
        StartCoroutine(RefreshTrophyListPanelCoroutine());
	}

    /// <summary>
    /// Turns each trophy saved as 2 into a map slot. A slot still 142 units wide is replaced with a
    /// clone of the map template, and every such slot then gets its two room marks updated.
    /// </summary>
    IEnumerator RefreshTrophyListPanelCoroutine()
    {
        string gotTrophyStr = SecuredPlayerPrefs.GetString("GotTrophy", "0000000000000000000000000000000");   // default : 31 trophies
        for (int i = 0; i < 31; i++)
        {
            int gotTrophy = Int32.Parse(gotTrophyStr.Substring(i, 1));

            if (gotTrophy == 2)    // 획득한 보물 상자 이면, 보물 상자의 위치에 표시
            {
                string mapARoomName = string.Empty;
                string mapBRoomName = string.Empty;
                util.GetLastRoomABToFindTreasure("tr" + (i + 1).ToString(), ref mapARoomName, ref mapBRoomName);

                // Width 142 is how this code recognises a slot made from the plain trophy
                // template; slots already built from the map template keep their object and only
                // have their marks refreshed.
                if (trophyImage[i].GetComponent<RectTransform>().sizeDelta.x == 142f) {
                    string objName = trophyImage[i].name;
                    DestroyObject(trophyImage[i].gameObject);
                    // Destroy takes effect later, so this waits until the old name can no longer
                    // be found before a replacement with the same name is created.
                    while (GameObject.Find(objName) != null) {
                        yield return new WaitForSeconds(0);
                    }
                    GameObject trophyMapImageTemplate = trophyListPanel.transform.FindChild("TrophyMapImageTemplate").gameObject;
                    // The template is hidden after the first load, so it is turned on just long
                    // enough for the clone to start active, then turned off again.
                    trophyMapImageTemplate.gameObject.SetActive(true);
                    float posx = -240 + (160 * (i % 4));
                    float posy = 333 - (105 * (i / 4));
                    trophyImage[i] = Instantiate(trophyMapImageTemplate,
                        new Vector3(posx, posy), Quaternion.identity).GetComponent<Image>();
                    trophyImage[i].sprite = sprTrophy[32];
                    trophyMapImageTemplate.gameObject.SetActive(false);
                    trophyImage[i].name = "TrophyImage" + (i + 1).ToString("D2");
                    trophyImage[i].transform.SetParent(trophyListPanel.transform.FindChild("TrophyImages").transform, false);
                }

                trophyImage[i].transform.FindChild("MapAImage").GetComponent<Image>().sprite = sprMapMark[Int32.Parse(util.GetMapMarkPNGName(mapARoomName))];
                trophyImage[i].transform.FindChild("MapBImage").GetComponent<Image>().sprite = sprMapMark[Int32.Parse(util.GetMapMarkPNGName(mapBRoomName))];
            }
        }

        // Hides the menu root that RefreshTrophyListPanel activated, so the refresh runs without
        // leaving the menu visible.
        menuPanel.gameObject.SetActive(false);
    }

    public void RefreshEpisodeListPanel () {
        StartCoroutine(RefreshEpisodeListPanelCR());
    }

    /// <summary>
    /// Repeats the episode panel layout and numbering from LoadEpisodeListPanelCR. It only turns
    /// Button components on for slots that are now unlocked; locked slots get the grey sprite and
    /// keep their current enabled state.
    /// </summary>
    IEnumerator RefreshEpisodeListPanelCR() {
        for (int i = 0; i < 4; i++) // 4 lines
        {
            for (int j = 1; j <= 7; j++) // 7 slots for each line
            {
                int stageNum = i * 7 + j;
                int ch = (stageNum - 1) / 10 + 1;
                int lv = stageNum - (ch - 1) * 10;
                if (ch == 3 && lv == 8) {
                    i = 4;
                    break;
                }
                string chStr = "BestMovesC" + ch.ToString("D2") + "L" + lv.ToString("D2");
                string chStrEasy = chStr + "Easy";
                int bestMoves = SecuredPlayerPrefs.GetInt(chStr, -1);
                int bestMovesEasy = SecuredPlayerPrefs.GetInt(chStrEasy, -1);
                if (bestMoves == -1 && bestMovesEasy == -1) {
                    episodeListPanel.transform.FindChild("StoryModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                        GetComponent<Image>().sprite = sprQuestionGrey;
                } else {
                    episodeListPanel.transform.FindChild("StoryModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                        GetComponent<Image>().sprite = charSprites.GetNPCSpriteByNPCIdx(GetEpisodePanelStoryModeSpriteIdx(stageNum));
                    episodeListPanel.transform.FindChild("StoryModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                        GetComponent<Button>().enabled = true;
                }
                episodeListPanel.transform.FindChild("StoryModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                    FindChild("Text").GetComponent<Text>().text = stageNum.ToString();
            }
        }

        string gotEpisodeStr = SecuredPlayerPrefs.GetString("GotEpisode", "0000000000000000");
        int unlockedEpisodeCount = 0;
        for (int i = 0; i < gotEpisodeStr.Length; i++) {
            if (gotEpisodeStr.Substring(i, 1).Equals("1")) {
                unlockedEpisodeCount++;
            }
        }

        int episodeCurrent = 0;
        for (int i = 0; i < 3; i++) {
            for (int j = 1; j <= 7; j++) {
                bool bEpisodeOpened = (episodeCurrent < unlockedEpisodeCount);
                episodeCurrent++;
                if (!bEpisodeOpened) {
                    episodeListPanel.transform.FindChild("DungeonModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                        GetComponent<Image>().sprite = sprQuestionGrey;
                } else {
                    episodeListPanel.transform.FindChild("DungeonModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                        GetComponent<Image>().sprite = charSprites.GetNPCSpriteByNPCIdx(GetEpisodePanelDungeonModeSpriteIdx(episodeCurrent));
                    episodeListPanel.transform.FindChild("DungeonModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                        GetComponent<Button>().enabled = true;
                }
                episodeListPanel.transform.FindChild("DungeonModeLine" + (i + 1).ToString()).FindChild("Button" + j.ToString("D2")).
                    FindChild("Text").GetComponent<Text>().text = episodeCurrent.ToString();

                if (i == 2 && j == 2) {
                    break;
                }
            }
        }

        // The coroutine does all its work at once and ends after a single yield.
        yield return null;
    }

    /// <summary>
    /// Pushes the saved smoothness setting to the active play mode's scene. The main screen has
    /// nothing to refresh.
    /// </summary>
    private void RefreshSmoothnessValue()
    {
        if (curMode == MenuScript.CURRENT_MODE.InfiniteMode)
        {
            infiniteModeScene.RefreshSmoothnessValue();
        }
        else if (curMode == MenuScript.CURRENT_MODE.StoryMode)
        {
            storyModeScene.RefreshSmoothnessValue();
        }
        else if (curMode == MenuScript.CURRENT_MODE.TimeAttackMode)
        {
            timeAttackModeScene.RefreshSmoothnessValue();
        }
        else if (curMode == MenuScript.CURRENT_MODE.Main)
        {
            
        }
    }

    /// <summary>
    /// Forwards the pause flag to the scene for the current mode, so gestures stop being detected
    /// while the menu is open.
    /// </summary>
    private void SetStopDetectToScene (bool bStop) {
        if (curMode == MenuScript.CURRENT_MODE.InfiniteMode)
        {
            infiniteModeScene.SetStopDetectGesture(bStop);
        }
        else if (curMode == MenuScript.CURRENT_MODE.StoryMode)
        {
            storyModeScene.SetStopDetectGesture(bStop);
        }
        else if (curMode == MenuScript.CURRENT_MODE.TimeAttackMode)
        {
            timeAttackModeScene.SetStopDetectGesture(bStop);
        }
        else if (curMode == MenuScript.CURRENT_MODE.Main)
        {
            mainScene.SetStopDetectGesture(bStop);
        }
    }

    /// <summary>
    /// Each mode's scene is told the menu closed before HideMenuPanel resumes gesture detection and
    /// applies the smoothness value.
    /// </summary>
    public void OnCloseButtonClicked () {
        efManager.PlayEffect(EF.Effect.Close);

        if (curMode == MenuScript.CURRENT_MODE.InfiniteMode) {
            infiniteModeScene.SetStopDetectGesture(false);
            infiniteModeScene.OnMenuClosed();
        } else if (curMode == MenuScript.CURRENT_MODE.StoryMode) {
            storyModeScene.OnMenuClosed();
        } else if (curMode == MenuScript.CURRENT_MODE.TimeAttackMode) {
            timeAttackModeScene.OnMenuClosed();
        } else if (curMode == MenuScript.CURRENT_MODE.Main) {
            mainScene.OnMenuClosed();
        }

        HideMenuPanel();
    }

    /// <summary>
    /// Saves the slider's value as an int and persists it at once.
    /// </summary>
    public void OnSmoothnessSliderValueChanged() {

        // ShowSettingsPanel forces the slider to 3 in this mode; returning here keeps that forced
        // value from overwriting the saved one if this handler is wired to the slider's change
        // event.
        if (curMode == MenuScript.CURRENT_MODE.TimeAttackMode)
        {
            return;
        }

        SecuredPlayerPrefs.SetInt("SmoothnessValue", (int)smoothnessSlider.value);
        SecuredPlayerPrefs.Save();
    }

    /// <summary>
    /// Stores the toggle as 1 or 0, the same encoding BindGameScene reads back.
    /// </summary>
    public void OnRewardGobblerToggleValueChanged() {
        SecuredPlayerPrefs.SetInt("ShowRewardGobbler", (tglRewardGobbler.isOn ? 1 : 0));
        SecuredPlayerPrefs.Save();
    }

    /// <summary>
    /// Clicking the tab of the panel already shown only plays the sound; the panel switch happens
    /// only when the target is not fully opaque.
    /// </summary>
    public void OnSettingsButtonClicked () {
        efManager.PlayEffect(EF.Effect.Select);
        if (settingsPanel.alpha != 1) {
            HideCurrentPanel();
            ShowSettingsPanel();
        }
    }

    /// <summary>
    /// The tab button is enabled only after LoadMiniMapPanelCR sets miniMapPanel, which this
    /// handler dereferences.
    /// </summary>
    public void OnMiniMapButtonClicked () {
        efManager.PlayEffect(EF.Effect.Select);
        if (miniMapPanel.alpha != 1) {
            HideCurrentPanel();
            ShowMiniMapPanel();
        }
    }

    public void OnTreasureButtonClicked() {
        efManager.PlayEffect(EF.Effect.Select);
        if (trophyListPanel.alpha != 1) {
            HideCurrentPanel();
            ShowTrophyListPanel();
        }
    }

    public void OnEpisodeButtonClicked()
    {
        efManager.PlayEffect(EF.Effect.Select);
        if (episodeListPanel.alpha != 1)
        {
            HideCurrentPanel();
            ShowEpisodeListPanel();
        }
    }

    /// <summary>
    /// chlvStr holds a two-digit chapter and a two-digit level, for example "0205" for chapter 2
    /// level 5.
    /// </summary>
    public void OnEpisodeStoryModeStageButtonClicked(string chlvStr)
    {
        // Repeated clicks while a dialog is open are ignored until OnEpisodeDialogClosed clears
        // the flag.
        if (isEpisodeDialogShowing)
        {
            return;
        }
        isEpisodeDialogShowing = true;
        int ch = Int32.Parse(chlvStr.Substring(0, 2));
        int lv = Int32.Parse(chlvStr.Substring(2, 2));

        efManager.PlayEffect(EF.Effect.Select);

        StartCoroutine(CallEpisodeDialog(ch, lv, true));
    }

    /// <summary>
    /// Dungeon episodes pass their number as the first dialog argument and 0 as the second.
    /// </summary>
    public void OnEpisodeDungeonModeStageButtonClicked(int num)
    {
        if (isEpisodeDialogShowing)
        {
            return;
        }
        isEpisodeDialogShowing = true;

        efManager.PlayEffect(EF.Effect.Select);

        StartCoroutine(CallEpisodeDialog(num, 0, false));
    }

    /// <summary>
    /// Instantiates the dialog prefab under "Canvas" and waits until its manager reports
    /// Initialized before resetting DialogStep to 0 and loading the story (chapter, level) or
    /// dungeon (episode) text.
    /// </summary>
    IEnumerator CallEpisodeDialog(int param1, int param2, bool bShowStoryMode)
    {
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/EpisodeDialogPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity);
        yield return new WaitForEndOfFrame();
        obj.transform.SetParent(GameObject.Find("Canvas").transform, false);
        obj.name = "EpisodeDialogPanel";
        EpisodeDialogScript es = obj.transform.FindChild("EpisodeDialogManager").GetComponent<EpisodeDialogScript>();
        while (!es.Initialized)
        {
            yield return new WaitForSeconds(0);
        }
        es.DialogStep = 0;
        if (bShowStoryMode)
        {
            es.LoadDialogString(param1, param2);
            es.ShowStoryDialog(true);
        }
        else
        {
            es.LoadDialogString(param1);
            es.ShowDungeonDialog(true);
        }
    }

    /// <summary>
    /// The dialog is found by the name CallEpisodeDialog gave it and destroyed, which allows the
    /// next episode dialog to open.
    /// </summary>
    public void OnEpisodeDialogClosed()
    {
        GameObject go = GameObject.Find("EpisodeDialogPanel");
        Destroy(go);
        isEpisodeDialogShowing = false;
    }

    /// <summary>
    /// Returns to the main scene. Unless bReset is set, it first saves which section the main scene
    /// should open with: the dungeon for infinite mode, the story list for story mode, time attack
    /// for time attack mode, or an empty string for the main screen itself.
    /// </summary>
    public void OnGiveUpButtonClicked(bool bReset=false) {
        efManager.PlayEffect(EF.Effect.Select);
        if (curMode == MenuScript.CURRENT_MODE.InfiniteMode) {
            // The reset path skips this write because OnResetPopUpYesButtonClicked has just wiped
            // and rebuilt the save data.
            if (!bReset) {
                SecuredPlayerPrefs.SetString("StartMainSceneWith", "DUNGEON");
                SecuredPlayerPrefs.Save();
            }
            infiniteModeScene.GoMainScene();
        } else if (curMode == MenuScript.CURRENT_MODE.StoryMode) {
            if (!bReset) {
                SecuredPlayerPrefs.SetString("StartMainSceneWith", "STORY");
                SecuredPlayerPrefs.Save();
            }
            storyModeScene.GoMainScene();
        } else if (curMode == MenuScript.CURRENT_MODE.Main) {
            if (!bReset) {
                SecuredPlayerPrefs.SetString("StartMainSceneWith", string.Empty);
                SecuredPlayerPrefs.Save();
            }
            mainScene.LoadMainScene();
        } else if (curMode == MenuScript.CURRENT_MODE.TimeAttackMode)
        {
            if (!bReset)
            {
                SecuredPlayerPrefs.SetString("StartMainSceneWith", "TIMEATTACK");
                SecuredPlayerPrefs.Save();
            }
            timeAttackModeScene.GoMainScene();
        }
    }

    /// <summary>
    /// Flips the saved flag (default on), updates the button sprite, and saves before playing the
    /// click sound.
    /// </summary>
    public void OnEffectOnOffButtonClicked () {
        bool isEffectOn = (SecuredPlayerPrefs.GetInt("EffectOn", 1) == 1);
        isEffectOn = !isEffectOn;
        if (isEffectOn) {
            settingsEffectButton.GetComponent<Image>().sprite = sprEffectOn;
        } else {
            settingsEffectButton.GetComponent<Image>().sprite = sprEffectOff;
        }
        SecuredPlayerPrefs.SetInt("EffectOn", (isEffectOn ? 1 : 0));
        SecuredPlayerPrefs.Save();

        efManager.PlayEffect(EF.Effect.Select);
	}

    /// <summary>
    /// Turning music back on restarts the track for the current mode; an Undefined mode restarts
    /// nothing but still updates the sprite.
    /// </summary>
    public void OnMusicOnOffButtonClicked() {
        bool isMusicOn = (SecuredPlayerPrefs.GetInt("MusicOn", 1) == 1);
        isMusicOn = !isMusicOn;
        SecuredPlayerPrefs.SetInt("MusicOn", (isMusicOn ? 1 : 0));
        SecuredPlayerPrefs.Save();
        if (isMusicOn) {
            if (curMode == MenuScript.CURRENT_MODE.InfiniteMode) {
                bgManager.PlayBGM(BG.BGM.Default);
            } else if (curMode == MenuScript.CURRENT_MODE.StoryMode) {
                bgManager.PlayBGM(BG.BGM.Default);
            } else if (curMode == MenuScript.CURRENT_MODE.Main) {
                bgManager.PlayBGM(BG.BGM.Main);
            } else if (curMode == MenuScript.CURRENT_MODE.TimeAttackMode) {
                bgManager.PlayBGM(BG.BGM.Default);
            } else { }
            settingsMusicButton.GetComponent<Image>().sprite = sprMusicOn;
        } else {
            bgManager.StopBGM();
            settingsMusicButton.GetComponent<Image>().sprite = sprMusicOff;
        }

        efManager.PlayEffect(EF.Effect.Select);
    }

    /// <summary>
    /// Only opens the confirmation popup; the wipe happens in OnResetPopUpYesButtonClicked.
    /// </summary>
    public void OnResetButtonClicked() {
        efManager.PlayEffect(EF.Effect.Select);
        ShowResetPopUpPanel();
    }

    /// <summary>
    /// Records that the review prompt should not appear again, then opens the store page.
    /// </summary>
    public void OnReviewButtonClicked() {
        efManager.PlayEffect(EF.Effect.Select);

        SecuredPlayerPrefs.SetInt("DoNotShowReviewPopUp", 1);
        SecuredPlayerPrefs.Save();

        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.godongo");
    }

    /// <summary>
    /// Instantiates the review popup prefab under "Canvas" one frame later and names it so it can
    /// be found.
    /// </summary>
    IEnumerator CallReviewPopUpCR() {
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/ReviewPopUpPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity);
        yield return new WaitForEndOfFrame();
        obj.transform.SetParent(GameObject.Find("Canvas").transform, false);
        obj.name = "ReviewPopUpPanel";
    }

    public void OnReviewPopUpClosed() {

    }

    /// <summary>
    /// Steps the saved language EN to JP to KO and back to EN; any other saved value goes to EN.
    /// The managers and this menu are then refreshed, and the scene gets an
    /// "OnLanguageSettingChanged" message.
    /// </summary>
    public void OnLanguageChangeButtonClicked() {
        efManager.PlayEffect(EF.Effect.Select);

        // find the right language
        string strNow = SecuredPlayerPrefs.GetString("Language", "EN");
        if (strNow.Equals("EN")) {
            SecuredPlayerPrefs.SetString("Language", "JP");
        } else if (strNow.Equals("JP")) {
            SecuredPlayerPrefs.SetString("Language", "KO");
        } else {
            SecuredPlayerPrefs.SetString("Language", "EN");
        }
        SecuredPlayerPrefs.Save();

        localString.RefreshLocalizedStringLanguae();
        this.UpdateLocalizedString();

        GameObject.Find("LocalizedStringManager").SendMessage("RefreshLocalizedStringLanguae");
        goGameScene.SendMessage("OnLanguageSettingChanged");
    }

    /// <summary>
    /// Shows the credits panel; OnCreditsCloseButtonClicked hides it.
    /// </summary>
    public void OnCreditsButtonClicked() {
        efManager.PlayEffect(EF.Effect.Select);
        goCreditsPanel.SetActive(true);
    }

    /// <summary>
    /// One-time reward: the 10th click in a session grants 3000 gold and sets "CreditEasterEgg",
    /// which blocks the reward in every later session.
    /// </summary>
    public void OnCreditsGetGoldButtonClicked () {
        // After the 10th click the saved flag already stops further counting, so this guard covers
        // only counts above 10.
        if (creditClickCount > 10)
            return;

        if (SecuredPlayerPrefs.GetInt("CreditEasterEgg", 0) != 0)
            return;

        creditClickCount++;
        if (creditClickCount == 10) {
            SecuredPlayerPrefs.SetInt("CreditEasterEgg", 1);

            efManager.PlayEffect(EF.Effect.GetItem2);
            // Reads, adds and writes the gold through Utility before saving, so the new total is
            // persisted together with the flag.
            util.SetGold(util.GetGold() + 3000);
            SecuredPlayerPrefs.Save();

            // Only the main screen's scene has a gold display to refresh; other scenes skip this.
            if (goGameScene.GetComponent<Main>() != null) {
                goGameScene.GetComponent<Main>().UpdateGoldCurrentHave();
            }
        }
    }

    public void OnCreditsCloseButtonClicked() {
        efManager.PlayEffect(EF.Effect.Close);
        goCreditsPanel.SetActive(false);
    }

    /// <summary>
    /// Applies the language's font and text to the parts of the menu that exist as soon as binding
    /// runs. The JP language uses the "J" font and every other language uses "KE".
    /// </summary>
    private void UpdateLocalizedString(){
        Font rFont = localString.GetLangCode() == LocalizedString.LANG.JP ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");

        settingsButton.transform.FindChild("Text").GetComponent<Text>().font = rFont;
        settingsPanel.transform.FindChild("Text").GetComponent<Text>().font = rFont;
        settingsPanel.transform.FindChild("MoveText").GetComponent<Text>().font = rFont;
        settingsPanel.transform.FindChild("RoughText").GetComponent<Text>().font = rFont;
        settingsPanel.transform.FindChild("SmoothText").GetComponent<Text>().font = rFont;
        settingsPanel.transform.FindChild("RewardGobblerToggle").FindChild("Label").GetComponent<Text>().font = rFont;
        settingsPanel.transform.FindChild("ResetButton").transform.FindChild("Text").GetComponent<Text>().font = rFont;
        settingsPanel.transform.FindChild("ReviewButton").transform.FindChild("Text").GetComponent<Text>().font = rFont;
        settingsPanel.transform.FindChild("CreditsButton").transform.FindChild("Text").GetComponent<Text>().font = rFont;
        settingsPanel.transform.FindChild("GiveUpButton").transform.FindChild("Text").GetComponent<Text>().font = rFont;
        settingsGiveUpButton.transform.FindChild("Text").GetComponent<Text>().font = rFont;

        settingsButton.transform.FindChild("Text").GetComponent<Text>().text = 
            localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_BUTTON");
        settingsPanel.transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_BUTTON");
        settingsPanel.transform.FindChild("MoveText").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_MOVE");
        settingsPanel.transform.FindChild("RoughText").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_ROUGHLY");
        settingsPanel.transform.FindChild("SmoothText").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_SMOOTHLY");
        settingsPanel.transform.FindChild("RewardGobblerToggle").FindChild("Label").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_REWARDGOBBLER");
        settingsPanel.transform.FindChild("ResetButton").transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_RESET");
        settingsPanel.transform.FindChild("ReviewButton").transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_REVIEW");
        settingsPanel.transform.FindChild("LanguageButton").transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_LANGUAGE");
        settingsPanel.transform.FindChild("CreditsButton").transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_CREDITS");
        settingsPanel.transform.FindChild("GiveUpButton").transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_LANGUAGE");
        // The give-up button reads "quit" in story and time attack modes and "save and quit" in
        // infinite mode.
        if (curMode == MenuScript.CURRENT_MODE.StoryMode || curMode == MenuScript.CURRENT_MODE.TimeAttackMode) {
            settingsGiveUpButton.transform.FindChild("Text").GetComponent<Text>().text = 
                localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_QUIT");
        } else if (curMode == MenuScript.CURRENT_MODE.InfiniteMode) {
            settingsGiveUpButton.transform.FindChild("Text").GetComponent<Text>().text =
                localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_SAVEANDQUIT");
        }

        // Version string comes from the build settings through Application.version.
        string strVer = Application.version;
        settingsPanel.transform.FindChild("VersionText").GetComponent<Text>().text = "<size=40>VER." + strVer + "</size>\nWWW.FACEBOOK.COM/EXAMPLEGAMES";

        // Panels that load lazily get their text in this coroutine, which waits for their loaders.
        StartCoroutine(UpdateLocalizedStringCR());
    }

    /// <summary>
    /// Works only on Android through JNI. It lists every installed package from the current
    /// activity's PackageManager and returns true as soon as one name matches exactly.
    /// </summary>
    private bool checkPackageAppIsPresent(string package)
    {
        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");    
        AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");

        // Flag 0 asks for the package list without extra details.
        AndroidJavaObject appList = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);       
        int size = appList.Call<int>("size");
        for(int i = 0; i < size; i++)
        {
            AndroidJavaObject appInfo = appList.Call<AndroidJavaObject>("get", i);
            string packageNew = appInfo.Get<string>("packageName");
            if(packageNew.CompareTo(package) == 0) // 일치
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Opens the page in the app named below when its package is installed, and in a browser
    /// otherwise.
    /// </summary>
    public void OnVersionTextClicked()
    {
        if(checkPackageAppIsPresent("com.facebook.katana"))
        {
            Application.OpenURL("fb://page/000000000000000");
        }
        else
        {
            Application.OpenURL("https://www.facebook.com/examplegames");
        }
    }

    /// <summary>
    /// Waits, when needed, for each lazily loaded panel the current mode uses before setting its
    /// fonts and then its localized texts. The later wait loops are already satisfied by the time
    /// they run.
    /// </summary>
    IEnumerator UpdateLocalizedStringCR() {

        Font rFont = localString.GetLangCode() == LocalizedString.LANG.JP ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");

        miniMapButton.transform.FindChild("Text").GetComponent<Text>().font = rFont;
        treasureButton.transform.FindChild("Text").GetComponent<Text>().font = rFont;
        episodeButton.transform.FindChild("Text").GetComponent<Text>().font = rFont;

        menuPanel.transform.FindChild("CloseButton").transform.FindChild("Text").GetComponent<Text>().font = rFont;
        resetPopUpPanel.transform.FindChild("PopUpMessage").GetComponent<Text>().font = rFont;
        resetPopUpPanel.transform.FindChild("NoButton").transform.FindChild("Text").GetComponent<Text>().font = rFont;
        resetPopUpPanel.transform.FindChild("YesButton").transform.FindChild("Text").GetComponent<Text>().font = rFont;

        // The mode conditions match those in CheckGameSceneBinded, so modes that never load a
        // panel never wait for it.
        if (curMode == MenuScript.CURRENT_MODE.Main || curMode == MenuScript.CURRENT_MODE.InfiniteMode) {
            while (!bMiniMapPanelLoaded) {
                yield return new WaitForSeconds(0);
            }
            miniMapScrollItems.transform.FindChild("SampleClearedText").GetComponent<Text>().font = rFont;
            miniMapScrollItems.transform.FindChild("SampleCurrentText").GetComponent<Text>().font = rFont;
            miniMapScrollItems.transform.FindChild("PortalDescription").GetComponent<Text>().font = rFont;

            while (!bTrophyListPanelLoaded) {
                yield return new WaitForSeconds(0);
            }
            trophyListPanel.transform.FindChild("Text").GetComponent<Text>().font = rFont;
        }

        if (curMode == MenuScript.CURRENT_MODE.Main || curMode == MenuScript.CURRENT_MODE.InfiniteMode || curMode == MenuScript.CURRENT_MODE.StoryMode) {
            while (!bEpisodeListPanelLoaded) {
                yield return new WaitForSeconds(0);
            }
            episodeListPanel.transform.FindChild("StoryModeListText").GetComponent<Text>().font = rFont;
            episodeListPanel.transform.FindChild("DungeonModeListText").GetComponent<Text>().font = rFont;
        }

        // These fields are set in the Inspector, so they can be updated without waiting for any
        // loader.
        miniMapButton.transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_MAP_BUTTON");
        treasureButton.transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_GEMS_BUTTON");
        episodeButton.transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_STORY_BUTTON");

        menuPanel.transform.FindChild("CloseButton").transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_CLOSE_BUTTON");

        resetPopUpPanel.transform.FindChild("PopUpMessage").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_RESET_POPUPMSG");
        resetPopUpPanel.transform.FindChild("NoButton").transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInCommon("COMMON_CANCEL");
        resetPopUpPanel.transform.FindChild("YesButton").transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_SETTINGS_RESET");

        if (curMode == MenuScript.CURRENT_MODE.Main || curMode == MenuScript.CURRENT_MODE.InfiniteMode) {
            while (!bMiniMapPanelLoaded) {
                yield return new WaitForSeconds(0);
            }
            miniMapScrollItems.transform.FindChild("SampleClearedText").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_MAP_CLEARED");
            miniMapScrollItems.transform.FindChild("SampleCurrentText").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_MAP_CURRENT");
            miniMapScrollItems.transform.FindChild("PortalDescription").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_MAP_PORTAL");        
            while (!bTrophyListPanelLoaded) {
                yield return new WaitForSeconds(0);
            }
            trophyListPanel.transform.FindChild("Text").GetComponent<Text>().text =
            localString.GetLocalizedStringInMenuPopUp("MENU_GEMS_BUTTON");
        }

        if (curMode == MenuScript.CURRENT_MODE.Main || curMode == MenuScript.CURRENT_MODE.InfiniteMode || curMode == MenuScript.CURRENT_MODE.StoryMode) {
            while (!bEpisodeListPanelLoaded) {
                yield return new WaitForSeconds(0);
            }
            episodeListPanel.transform.FindChild("StoryModeListText").GetComponent<Text>().text =
                localString.GetLocalizedStringInMenuPopUp("MENU_STORY_STORY");
            episodeListPanel.transform.FindChild("DungeonModeListText").GetComponent<Text>().text =
                localString.GetLocalizedStringInMenuPopUp("MENU_STORY_DUNGEON");
        }
    }

    /// <summary>
    /// Dismisses the reset confirmation without touching any saved data.
    /// </summary>
    public void OnResetPopUpNoButtonClicked() {
        efManager.PlayEffect(EF.Effect.Close);
        HideResetPopUpPanel(); 
    }

    /// <summary>
    /// Wipes all saved progress but keeps four settings: the sound effect and music flags, the
    /// language and the purchase flag. It marks the save as just reset and goes back to the main
    /// scene.
    /// </summary>
    public void OnResetPopUpYesButtonClicked()
    {
        // Read before DeleteAll, because the wipe removes these values.
        bool isEffectOn = (SecuredPlayerPrefs.GetInt("EffectOn", 1) == 1);
        bool isMusicOn = (SecuredPlayerPrefs.GetInt("MusicOn", 1) == 1);
        string lang = SecuredPlayerPrefs.GetString("Language", "EN");
        bool bBetaHairbandPurchased = (SecuredPlayerPrefs.GetInt("BetaHairBandPurchased", 0) == 1 ? true : false);

        // Saved straight after the wipe so the empty state is written before the kept values are
        // set again.
        SecuredPlayerPrefs.DeleteAll();

        SecuredPlayerPrefs.Save();

        SecuredPlayerPrefs.SetInt("EffectOn", (isEffectOn ? 1 : 0));
        SecuredPlayerPrefs.SetInt("MusicOn", (isMusicOn ? 1 : 0));
        SecuredPlayerPrefs.SetString("Language", lang);
        SecuredPlayerPrefs.SetInt("BetaHairBandPurchased", (bBetaHairbandPurchased ? 1 : 0));
        // A marker for the next scene to read; nothing in this file reads it.
        SecuredPlayerPrefs.SetInt("JustReset", 1);
        SecuredPlayerPrefs.Save();

        // bReset keeps OnGiveUpButtonClicked from writing "StartMainSceneWith" into the fresh
        // save.
        OnGiveUpButtonClicked(true);
    }

    /// <summary>
    /// Decides whether a tapped map mark opens the portal popup: A1 never needs a portal, and other
    /// rooms need their character in the floor's open string to be '1'.
    /// </summary>
    public void OnMapMarkClicked() {
        efManager.PlayEffect(EF.Effect.Select);

        // The selected object's name must hold a letter and two-digit floor at offset 5, as in the
        // "Image" + letter + D2 + "F" tile names. For example "ImageC10F" gives "C10", and
        // "ImageA05F" gives "A05", which the next step turns into "A5".
        string clickedRoomName = EventSystem.current.currentSelectedGameObject.name.Substring(5, 3);
        int num = Int32.Parse(clickedRoomName.Substring(1, 2));
        // Drops the zero padding so the room name matches the unpadded form used elsewhere, such
        // as "A1".
        if (num < 10) {
            clickedRoomName = clickedRoomName.Substring(0, 1) + num.ToString();
        }

        if (clickedRoomName.Equals("A1"))
        {
            StartCoroutine(CallRoomNotOpenedPopUp(localString.GetLocalizedStringInMenuPopUp("MENU_MAP_PORTAL_NOTNEEDED")));
            return;
        }

        string key = num.ToString();
        // The floor number selects the save key. A floor never visited has no string, so all of
        // its rooms count as not visited.
        string strVals = SecuredPlayerPrefs.GetString("MiniMapRoomOpen" + key, string.Empty);
        if (strVals.Length > 0)
        {
            // The letter's position in that floor's prefix string picks the character to check.
            // For example, C10 looks at character 2 of "ABCDEFGHIJ".
            int prefixIdx = roomPrefixInEachFloor[num - 1].IndexOf(clickedRoomName.Substring(0, 1));

            if (strVals.Substring(prefixIdx, 1).Equals("1"))
            {
                StartCoroutine(CallPortalPopUp(clickedRoomName));
            }
            else
            {
                StartCoroutine(CallRoomNotOpenedPopUp(localString.GetLocalizedStringInMenuPopUp("MENU_MAP_PORTAL_NOTVISITED")));
                return;
            }
        }
        else
        {
            StartCoroutine(CallRoomNotOpenedPopUp(localString.GetLocalizedStringInMenuPopUp("MENU_MAP_PORTAL_NOTVISITED")));
            return;
        }
    }

    /// <summary>
    /// Shows a single shared message popup: if one named "CommonPopUpPanel" already exists, nothing
    /// new is created.
    /// </summary>
    IEnumerator CallRoomNotOpenedPopUp(string message) {
        if (GameObject.Find("CommonPopUpPanel") != null) {
            yield return null;
        } else {
            GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/CommonPopUpPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity);
            yield return new WaitForEndOfFrame();
            obj.transform.SetParent(GameObject.Find("Canvas").transform, false);
            obj.name = "CommonPopUpPanel";
            // The caller tag is passed on so the popup knows this message came from the mini map.
            obj.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetCaller(CommonPopUpScript.POPUPCALLER.MiniMap_RoomNotOpened);
            obj.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetPopUpMessageText(message, TextAnchor.MiddleCenter);
            obj.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetOKButtonText(localString.GetLocalizedStringInCommon("COMMON_OK"));
        }
    }

    public void OnRoomNotOpenedClosed() {
        efManager.PlayEffect(EF.Effect.Close);
    }

    /// <summary>
    /// Creates the portal popup under "Canvas" one frame later and passes it the tapped room, in
    /// its unpadded form.
    /// </summary>
    IEnumerator CallPortalPopUp(string clickedRoomName) {
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/PortalPopUpPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity);
        yield return new WaitForEndOfFrame();
        obj.transform.SetParent(GameObject.Find("Canvas").transform, false);
        obj.name = "PortalPopUpPanel";
        obj.transform.FindChild("PortalManager").GetComponent<PortalPopUpScript>().SetMapMarkImageAndFloor(clickedRoomName);
    }

    /// <summary>
    /// A portal may have been used, so the shown portal count is read again.
    /// </summary>
    public void OnPortalPopUpClosed() {
        RefreshPortalCurrentHave();
    }

    /// <summary>
    /// Opens the shop popup with its portal item highlighted.
    /// </summary>
    public void OnCallShopButtonClicked() {
        efManager.PlayEffect(EF.Effect.Select);
        StartCoroutine(CallShopPopUp());
    }

    IEnumerator CallShopPopUp() {
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/ShopPopUpPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity);
        yield return new WaitForEndOfFrame();
        obj.transform.SetParent(GameObject.Find("Canvas").transform, false);
        obj.name = "ShopPopUpPanel";

        obj.transform.FindChild("ShopManager").GetComponent<ShopPopUpScript>().DoShineAnimation(ShopPopUpScript.buyKind.Portal);
    }

    /// <summary>
    /// Updates the shown portal count after a purchase.
    /// </summary>
    public void OnShopPopUpBuyPortalSuccess() {
        RefreshPortalCurrentHave();
    }

    /// <summary>
    /// Needs miniMapScrollItems, so it works only after LoadMiniMapPanelCR has run. Shows the saved
    /// "PortalCount", which is 0 if never saved, as "X n".
    /// </summary>
    private void RefreshPortalCurrentHave() {
        miniMapScrollItems.transform.FindChild("PortalCurrentHave").GetComponent<Text>().text = "X " + SecuredPlayerPrefs.GetInt("PortalCount", 0).ToString();
    }

    /// <summary>
    /// Hides only the panel recorded in curPanel; with Undefined nothing is hidden.
    /// </summary>
    private void HideCurrentPanel()
    {
        if(curPanel == MenuScript.CURRENT_PANEL.Settings)
        {
            HideSettingsPanel();
        }
        else if (curPanel == MenuScript.CURRENT_PANEL.MiniMap)
        {
            HideMiniMapPanel();
        }
        else if (curPanel == MenuScript.CURRENT_PANEL.Trophy)
        {
            HideTrophyListPanel();
        }
        else if (curPanel == MenuScript.CURRENT_PANEL.Episode)
        {
            HideEpisodeListPanel();
        }
    }

    /// <summary>
    /// Puts every tab back to the unselected look: label at zero offset and arrow hidden. Each
    /// Show*Panel then marks its own tab.
    /// </summary>
    private void DisableAllArrowImages()
    {
        settingsButton.transform.FindChild("Text").localPosition = Vector3.zero;
        miniMapButton.transform.FindChild("Text").localPosition = Vector3.zero;
        treasureButton.transform.FindChild("Text").localPosition = Vector3.zero;
        episodeButton.transform.FindChild("Text").localPosition = Vector3.zero;

        settingsButton.transform.FindChild("ArrowImage").gameObject.SetActive(false);
        miniMapButton.transform.FindChild("ArrowImage").gameObject.SetActive(false);
        treasureButton.transform.FindChild("ArrowImage").gameObject.SetActive(false);
        episodeButton.transform.FindChild("ArrowImage").gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the menu and pauses scene gestures. panelName picks the first tab: "SETTINGS",
    /// "MINIMAP" or "TROPHY". An empty name opens settings, and any other name leaves every tab
    /// hidden.
    /// </summary>
    public void ShowMenuPanel(string panelName = "")
    {
        // The menu's parent object is the one HideMenuPanel turns off, so it is turned on first.
        transform.parent.gameObject.SetActive(true);

        SetStopDetectToScene(true);

        // If it is beta purchased state,
        bool bBetaHairbandPurchased = SecuredPlayerPrefs.GetInt("BetaHairBandPurchased", 0) == 1 ? true : false;
        // The main screen always uses the lower layout offset regardless of the purchase flag.
        if(curMode == MenuScript.CURRENT_MODE.Main)
        {
            bBetaHairbandPurchased = true;
        }
        // The menu moves down (-60 or -10) while its background moves up by the same amount, so
        // the background stays in place while the content shifts.
        menuPanel.transform.localPosition = (bBetaHairbandPurchased ? new Vector3(0f, -60f, 0f) : new Vector3(0f, -10f, 0f));
        menuPanel.transform.FindChild("BGPanel").localPosition = (bBetaHairbandPurchased ? new Vector3(0f, 60f, 0f) : new Vector3(0f, 10f, 0f));
        // Fades the menu in over 0.2 seconds.
        menuPanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(0.2f);

        // Clears tab markers and the last panel before the selected tab is shown.
        DisableAllArrowImages();
        HideCurrentPanel();

        if (panelName.Length > 0) {
            if (panelName.Equals("SETTINGS")) {
                ShowSettingsPanel();
            } else if (panelName.Equals("MINIMAP")) {
                ShowMiniMapPanel();
            } else if (panelName.Equals("TROPHY")) {
                ShowTrophyListPanel();
            }
        } else {
            ShowSettingsPanel();
        }
    }

    /// <summary>
    /// Moves the menu off-screen so IsMenuPanelShowing reports false, resumes gestures, applies any
    /// smoothness change, and then turns off the parent object.
    /// </summary>
    public void HideMenuPanel()
    {
        menuPanel.transform.localPosition = new Vector3(1280f, -1280f, 0f);

        SetStopDetectToScene(false);

        // Runs after the settings panel may have changed the saved value, so the scene picks up
        // the new setting.
        RefreshSmoothnessValue();

        transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the settings tab and loads the slider: 3 is forced in time attack, and other modes use
    /// the saved value, which defaults to 3.
    /// </summary>
    public void ShowSettingsPanel()
    {
        settingsPanel.gameObject.SetActive(true);
        curPanel = CURRENT_PANEL.Settings;
        settingsPanel.alpha = 1;
        settingsPanel.blocksRaycasts = true;

        DisableAllArrowImages();
        settingsButton.transform.FindChild("Text").localPosition = selectedTabTextPos;
        settingsButton.transform.FindChild("ArrowImage").gameObject.SetActive(true);

        if (curMode == MenuScript.CURRENT_MODE.TimeAttackMode)
        {
            smoothnessSlider.value = 3;
        }
        else
        {
            smoothnessSlider.value = SecuredPlayerPrefs.GetInt("SmoothnessValue", 3);
        }
    }

    public void HideSettingsPanel()
    {
        settingsPanel.alpha = 0;
        settingsPanel.blocksRaycasts = false;
        settingsPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the mini-map tab and scrolls the list to the current room's floor. In infinite mode
    /// the room comes from the live game info; otherwise it comes from the saved
    /// "InfiniteRoomName", which defaults to "A1".
    /// </summary>
    public void ShowMiniMapPanel()
    {
        miniMapPanel.gameObject.SetActive(true);
        curPanel = CURRENT_PANEL.MiniMap;
        miniMapPanel.alpha = 1;
        miniMapPanel.blocksRaycasts = true;

        DisableAllArrowImages();
        miniMapButton.transform.FindChild("Text").localPosition = selectedTabTextPos;
        miniMapButton.transform.FindChild("ArrowImage").gameObject.SetActive(true);

        string curRoomName = string.Empty;
        if (curMode == MenuScript.CURRENT_MODE.InfiniteMode) {
            curRoomName = infiniteModeScene.gameInfo.roomName;
        } else {
            curRoomName = SecuredPlayerPrefs.GetString("InfiniteRoomName", "A1");
        }
        // Everything after the room's first letter is read as the floor number; for example "C10"
        // gives 10.
        int curRoomNum = Int32.Parse(curRoomName.Substring(1, curRoomName.Length-1));

        // Floors 1 to 6 use -219, floors 16 and up use 219, and floors 7 to 15 step by 292.5 / 6 =
        // 48.75 from -188. For example, floor 10 gives -188 + 3 × 48.75 = -41.75.
        float defaultPos;
        if (curRoomNum <= 6) {
            defaultPos = -219f;
        } else if (curRoomNum < 16) {
            defaultPos = -188f + ((curRoomNum-7) * (292.5f / 6f));
        } else if (curRoomNum >= 16) {
            defaultPos = 219f;
        } else {
            defaultPos = 0;
        }
        miniMapScrollItems.transform.parent.transform.localPosition = new Vector3(0f, defaultPos);

        RefreshPortalCurrentHave();
    }

    /// <summary>
    /// Fades the panel out, stops it taking clicks and turns its object off.
    /// </summary>
    public void HideMiniMapPanel()
    {
        miniMapPanel.alpha = 0;
        miniMapPanel.blocksRaycasts = false;
        miniMapPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Marks the trophy tab as selected and shows its panel; the slot contents come from the loader
    /// and refresh coroutine.
    /// </summary>
    public void ShowTrophyListPanel()
    {
        trophyListPanel.gameObject.SetActive(true);
        curPanel = CURRENT_PANEL.Trophy;
        trophyListPanel.alpha = 1;
        trophyListPanel.blocksRaycasts = true;

        DisableAllArrowImages();
        treasureButton.transform.FindChild("Text").localPosition = selectedTabTextPos;
        treasureButton.transform.FindChild("ArrowImage").gameObject.SetActive(true);
    }

    public void HideTrophyListPanel()
    {
        trophyListPanel.alpha = 0;
        trophyListPanel.blocksRaycasts = false;
        trophyListPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Marks the episode tab as selected and shows its panel.
    /// </summary>
    public void ShowEpisodeListPanel()
    {
        episodeListPanel.gameObject.SetActive(true);
        curPanel = CURRENT_PANEL.Episode;
        episodeListPanel.alpha = 1;
        episodeListPanel.blocksRaycasts = true;

        DisableAllArrowImages();
        episodeButton.transform.FindChild("Text").localPosition = selectedTabTextPos;
        episodeButton.transform.FindChild("ArrowImage").gameObject.SetActive(true);
    }

    public void HideEpisodeListPanel()
    {
        episodeListPanel.alpha = 0;
        episodeListPanel.blocksRaycasts = false;
        episodeListPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Centres the reset confirmation and offsets its background with the same purchase-flag rule
    /// as ShowMenuPanel.
    /// </summary>
    private void ShowResetPopUpPanel() {
        resetPopUpPanel.gameObject.SetActive(true);
        resetPopUpPanel.alpha = 1;
        resetPopUpPanel.transform.localPosition = new Vector3(0f, 0f, 0f);

        bool bBetaHairbandPurchased = SecuredPlayerPrefs.GetInt("BetaHairBandPurchased", 0) == 1 ? true : false;
        if (curMode == MenuScript.CURRENT_MODE.Main) {
            bBetaHairbandPurchased = true;
        }
        resetPopUpPanel.transform.FindChild("BGPanel").localPosition = (bBetaHairbandPurchased ? new Vector3(0f, 60f, 0f) : new Vector3(0f, 10f, 0f));
    }

    /// <summary>
    /// Moves the popup off to x = 1280 as well as turning it off.
    /// </summary>
    private void HideResetPopUpPanel() {
        resetPopUpPanel.transform.localPosition = new Vector3(1280f, 0f, 0f);
        resetPopUpPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// With a room name, marks that single room as just entered and recounts progress. With no
    /// argument, rebuilds every floor's tiles from the saved open strings and writes the progress
    /// text.
    /// </summary>
    public void ChangeMiniMapMarkImages(string roomName = "")
    {
        if (roomName.Length > 0)
        {
            string numAlpha = roomName.Substring(0, 1);
            string numBeta = roomName.Substring(1, roomName.Length - 1).ToString();

            // Tile names pad the floor to two digits; for example, "A5" becomes "ImageA05F".
            Image newRMI = miniMapScrollItems.transform.FindChild("Image" + numAlpha + Int32.Parse(numBeta).ToString("D2") + "F").FindChild("MapMarkImage").GetComponent<Image>();

            // Sprite index comes from Utility's mark name parsed as an int, so that name must be
            // numeric.
            newRMI.sprite = sprMapMark[Int32.Parse(util.GetMapMarkPNGName(numAlpha + numBeta))];
            newRMI.transform.localPosition = new Vector3(0f, -3f, 0f);

            // The just-entered tile uses sprMiniMap[1], unlike the [0] or [3] used for other
            // opened rooms in the full rebuild.
            newRMI.transform.parent.GetComponent<Image>().sprite = sprMiniMap[1];

            UpdateMiniMapProgressText();
        }
        else
        {
            string prefix = string.Empty;
            string key = string.Empty;
            int cnt = 0;
            int maxcnt = 0;

            // 209 equals the total number of letters across all roomPrefixInEachFloor entries, so
            // opening every room gives 100%.
            maxcnt = 209;

            // Floors with no saved string are skipped and their tiles keep whatever sprite they
            // already had.
            for (int roomNum = 0; roomNum < 21; roomNum++)
            {
                key = (roomNum + 1).ToString();
                // Character i of the floor's string belongs to the room lettered
                // roomPrefixInEachFloor[floor-1][i]; '1' means opened.
                string strVals = SecuredPlayerPrefs.GetString("MiniMapRoomOpen" + key, string.Empty);

                if (strVals.Length > 0)
                {
                    for (int i = 0; i < roomPrefixInEachFloor[roomNum].Length; i++)
                    {
                        prefix = roomPrefixInEachFloor[roomNum].Substring(i, 1);
                        Image newRMI = miniMapScrollItems.transform.FindChild("Image" + prefix + Int32.Parse(key).ToString("D2") + "F").FindChild("MapMarkImage").GetComponent<Image>();
                        if (strVals.Substring(i, 1).Equals("1"))
                        {
                            bool bFoundRoom = false;
                            // Linear search of clearRoomName using the unpadded room name built
                            // from prefix and key.
                            for (int j = 0; j < clearRoomName.GetLength(0); j++)
                            {
                                if (clearRoomName[j].Equals(prefix + key))
                                {
                                    bFoundRoom = true;
                                    break;
                                }
                            }

                            if (bFoundRoom)
                            {
                                newRMI.transform.parent.GetComponent<Image>().sprite = sprMiniMap[3];
                            }
                            else
                            {
                                newRMI.transform.parent.GetComponent<Image>().sprite = sprMiniMap[0];
                            }

                            // Opened rooms show their map mark nudged 3 units down; unopened rooms
                            // get sprMiniMap[2] and the mark back at zero.
                            int idx = Int32.Parse(util.GetMapMarkPNGName(prefix + key));
                            newRMI.GetComponent<Image>().sprite = sprMapMark[idx];
                            newRMI.transform.localPosition = new Vector3(0f, -3f, 0f);

                            cnt++;
                        }
                        else
                        {
                            newRMI.transform.parent.GetComponent<Image>().sprite = sprMiniMap[2];
                            newRMI.transform.localPosition = new Vector3(0f, 0f, 0f);
                        }
                    }
                }
            }

            // Percent uses one decimal place. For example, 52 opened gives 52 / 209 × 100 = 24.88,
            // shown as "52 / 209 (24.9%)".
            miniMapScrollItems.transform.FindChild("ProgressText").GetComponent<Text>().text = cnt.ToString() + " / " + maxcnt.ToString()
                + " (" + (string.Format("{0:#0.0}", (float)cnt / (float)maxcnt * 100f)) + "%)";
        }
    }

    /// <summary>
    /// Recounts '1' characters over all floors without touching any tile; used after a single room
    /// changes.
    /// </summary>
    private void UpdateMiniMapProgressText()
    {
        int cnt = 0;
        int maxcnt = 0;

        maxcnt = 209;

        for (int roomNum = 0; roomNum < 21; roomNum++)
        {
            string strVals = SecuredPlayerPrefs.GetString("MiniMapRoomOpen" + (roomNum+1).ToString(), string.Empty);

            if (strVals.Length > 0)
            {
                for (int i = 0; i < roomPrefixInEachFloor[roomNum].Length; i++)
                {
                    if (strVals.Substring(i, 1).Equals("1"))
                    {
                        cnt++;
                    }
                }
            }
        }

        miniMapScrollItems.transform.FindChild("ProgressText").GetComponent<Text>().text = cnt.ToString() + " / " + maxcnt.ToString()
            + " (" + (string.Format("{0:#0.0}", (float)cnt / (float)maxcnt * 100f)) + "%)";
    }

    /// <summary>
    /// Swaps the room's tile back to the plain opened sprite. The mark and the saved open string
    /// are left unchanged; an empty name does nothing.
    /// </summary>
    public void SetMapMarkNotNow (string roomName) {
        if (roomName.Length > 0)
        {
            string numAlpha = roomName.Substring(0, 1);
            string numBeta = roomName.Substring(1, roomName.Length - 1).ToString();

            Image newRMI = miniMapScrollItems.transform.FindChild("Image" + numAlpha + Int32.Parse(numBeta).ToString("D2") + "F").FindChild("MapMarkImage").GetComponent<Image>();
            newRMI.transform.parent.GetComponent<Image>().sprite = sprMiniMap[0];
        }
    }

    // When entering the room, update Minimap's mark
    public void SetMapMarkOpened(string roomName) {
        // The room name is a letter followed by the floor number; for example, "B3" is letter B on
        // floor 3.
        string prefix = roomName.Substring(0, 1);

        int roomNum = Int32.Parse(roomName.Substring(1, roomName.Length - 1));

        string strVals = SecuredPlayerPrefs.GetString("MiniMapRoomOpen" + roomNum.ToString(), string.Empty);
        // A floor with no saved string starts as one '0' per room letter. For example, floor 3
        // ("AB") starts as "00".
        if (strVals.Length < 1)
        {
            for (int i = 0; i < roomPrefixInEachFloor[roomNum - 1].Length; i++)
            {
                strVals += "0";
            }
        }

        // The room's letter must appear in its floor's prefix string; if it doesn't, prefixIdx
        // stays -1 and the Substring call below throws.
        int prefixIdx = -1;
        for (int i = 0; i < roomPrefixInEachFloor[roomNum - 1].Length; i++)
        {
            if (roomPrefixInEachFloor[roomNum - 1].Substring(i, 1).Equals(prefix))
            {
                prefixIdx = i;
                break;
            }
        }

        // Rebuilds the string with a '1' at the room's position. For example, B3 turns "00" into
        // "01".
        strVals = strVals.Substring(0, prefixIdx) + "1" + strVals.Substring(prefixIdx + 1, strVals.Length - prefixIdx - 1);

        SecuredPlayerPrefs.SetString("MiniMapRoomOpen" + roomNum.ToString(), strVals);
        SecuredPlayerPrefs.Save();

        // Marks the room as just entered on the map and recounts progress, now that the save holds
        // the new state.
        ChangeMiniMapMarkImages(roomName);
    }
}
