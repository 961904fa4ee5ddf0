/*
 * Runs the episode dialog overlay. It loads a table of speaker and line pairs, either for a
 * story-mode chapter and level or for an infinite-mode episode, and shows one row per step with
 * the speaker's portrait, name and text. Callers must call a LoadDialogString overload first,
 * which fills dialogInfo and sets the mode, and then ShowStoryDialog or ShowDungeonDialog;
 * OnDialogNextClicked advances the step and shows it again. When the rows run out, a pop-up offers
 * the next level or episode, or reports that none remain. Two coroutines run alongside: one cycles
 * portrait frames while the panel is up, and one shakes the panel for effect rows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class EpisodeDialogScript : MonoBehaviour
{
    /// <summary>
    /// Mode picked by the last LoadDialogString call; OnDialogNextClicked and both pop-up handlers
    /// branch on it, and Undefined makes them do nothing.
    /// </summary>
    enum CURRENT_MODE { Main = 0, StoryMode, InfiniteMode, Undefined }
    private CURRENT_MODE curDialog = CURRENT_MODE.Undefined;

    private int chapter = -1;
    private int level = -1;
    /// <summary>
    /// Episode index last loaded in infinite mode; the pop-up compares it plus one against the
    /// number of owned episodes.
    /// </summary>
    private int unlockedEPCount = -1;

    private LocalizedString localString;

    private CommonDialog commonDialog;

    private CanvasGroup dialogPanel;
    private CanvasGroup nextDialogPopUpPanel;

    private Text dpNameText;
    private Text dpDialogText;

    private Image dpNPCImage;
    /// <summary>
    /// Four portrait frames cycled by ShowingDialogCR; LoadDialogCharImage refills them for each
    /// speaker.
    /// </summary>
    private Sprite[] dpNPCSpr;

    private Image dpArrowImage;

    /// <summary>
    /// Row index into dialogInfo; once it reaches the row count, the show methods switch to the
    /// next-dialog pop-up.
    /// </summary>
    private int dialogStep = 0;
    private Text txtNextDialogPopUpMsg;
    private Text txtCloseButton;
    private Text txtContinueButton;

    /// <summary>
    /// Rows are dialog steps; column 0 is the speaker name and column 1 is the spoken line.
    /// </summary>
    public string[,] dialogInfo;

    private CharacterSprites charSprites;
    public static int MAX_CHAR_SPRITE = 4;

    public Sprite sprYesButton;
    public Sprite sprNoButton;

    /// <summary>
    /// Current portrait frame, kept between 0 and 3 by ShowingDialogCR and read again whenever the
    /// speaker changes.
    /// </summary>
    private int NPCAnimationIndex = 0;
    /// <summary>
    /// Guards ShowingDialogCR so only one frame loop runs; HideDialogPanel clears it, which ends
    /// the loop on its next pass.
    /// </summary>
    private bool isShowingDialogPanel = false;
    private float timePassedForDialogPanelAnimation = 0.0f;

    /// <summary>
    /// Keeps EarthquakeAnimationCR looping; DoEarthquakeEffect sets it for three seconds.
    /// </summary>
    private bool bDoEarthquakeAnimation = false;
    private float timePassedForEarthquakeAnimation = 0.0f;
    /// <summary>
    /// Shake phase: 0 is a small shake, 1 is a pause, 2 is a large shake and 3 recenters the panel.
    /// </summary>
    private int earthquakeAnimationStep = 0;
    private int earthquakeVibrateCount = 0;

    private EF efManager;
    private bool bInitialized = false;

    public int DialogStep 
    {
        get { return dialogStep; }
        set { dialogStep = value; }
    }

    public bool Initialized
    {
        get { return bInitialized; }
        set { bInitialized = value; }
    }
    
    // Use this for initialization
    void Start ()
    {
        // The flag is set only at the end of Initialize, so a setup that has already run through
        // the public property is not repeated.
        if (!bInitialized)
        {
            Initialize();
        }
    }

    void Initialize()
    {
        // The effect and string managers are reused if one exists and created otherwise, then kept
        // across scene loads so every scene shares one instance.
        if (GameObject.Find("EFManager") != null)
        {
            efManager = GameObject.Find("EFManager").GetComponent<EF>();
            DontDestroyOnLoad(efManager);
        }
        else
        {
            var eff = new GameObject("EFManager");
            efManager = eff.AddComponent<EF>();
            DontDestroyOnLoad(efManager);
        }

        if (GameObject.Find("LocalizedStringManager") != null)
        {
            localString = GameObject.Find("LocalizedStringManager").GetComponent<LocalizedString>();
            DontDestroyOnLoad(localString);
        }
        else
        {
            var lz = new GameObject("LocalizedStringManager");
            localString = lz.AddComponent<LocalizedString>();
            DontDestroyOnLoad(localString);
        }

        // These objects must already exist in the scene; if Find returns null, the chained
        // GetComponent call throws.
        commonDialog = GameObject.Find("CommonDialogManager").GetComponent<CommonDialog>();
        charSprites = GameObject.Find("CharacterSpriteManager").GetComponent<CharacterSprites>();

        // The CanvasGroup used as the dialog panel sits on the parent of the EpisodeDialogManager
        // object, and all text and image parts are looked up under its UpperTextPanel child.
        dialogPanel = GameObject.Find("EpisodeDialogManager").transform.parent.GetComponent<CanvasGroup>();
        dpNameText = dialogPanel.transform.FindChild("UpperTextPanel").FindChild("CharNameText").GetComponent<Text>();
        dpDialogText = dialogPanel.transform.FindChild("UpperTextPanel").FindChild("CharDialogText").GetComponent<Text>();
        dpNPCImage = dialogPanel.transform.FindChild("UpperTextPanel").FindChild("CharImage").GetComponent<Image>();
        dpArrowImage = dialogPanel.transform.FindChild("UpperTextPanel").FindChild("ArrowImage").GetComponent<Image>();

        dpNameText.text = string.Empty;
        dpDialogText.text = string.Empty;
        dpNPCImage.sprite = charSprites.sprAlpha;

        nextDialogPopUpPanel = GameObject.Find("NextDialogPopUpPanel").GetComponent<CanvasGroup>();
        txtNextDialogPopUpMsg = nextDialogPopUpPanel.transform.FindChild("PopUpMessage").GetComponent<Text>();
        txtCloseButton = nextDialogPopUpPanel.transform.FindChild("CloseButton").FindChild("Text").GetComponent<Text>();
        txtContinueButton = nextDialogPopUpPanel.transform.FindChild("ContinueButton").FindChild("Text").GetComponent<Text>();

        // Both panels start hidden off-screen. Later code shows them by moving them back rather
        // than by deactivating them.
        HideDialogPanel();
        HideNextDialogPopUpPanel();

        // Must be allocated before any show call, because LoadDialogCharImage writes into it by
        // index.
        dpNPCSpr = new Sprite[4];

        UpdateLocalizedString();

        bInitialized = true;
    }

    /// <summary>
    /// Applies the font and line spacing for the stored language, then fills the pop-up texts.
    /// Japanese uses the J font with spacing 1.2; every other language uses KE with 1.05.
    /// </summary>
    void UpdateLocalizedString()
    {
        Font fontInUse = (localString.GetLangCode() == LocalizedString.LANG.JP) ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");
        dpNameText.font = fontInUse;
        dpDialogText.font = fontInUse;
        dpDialogText.lineSpacing = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 1.2f : 1.05f;
        txtNextDialogPopUpMsg.font = fontInUse;
        txtCloseButton.font = fontInUse;
        txtContinueButton.font = fontInUse;

        txtNextDialogPopUpMsg.text = localString.GetLocalizedStringInEpisodePopUp("EPISODE_NEXT_MSG");
        txtCloseButton.text = localString.GetLocalizedStringInCommon("COMMON_NO");
        txtContinueButton.text = localString.GetLocalizedStringInCommon("COMMON_YES");
    }
    /// <summary>
    /// Shows row dialogStep of a story dialog, or the next-dialog pop-up once the step passes the
    /// last row. The panel itself is brought in only at step 0; later steps only swap the text and
    /// portrait.
    /// </summary>
    public void ShowStoryDialog(bool bFadeIn = true)
    {
        // GetLength(0) is the row count, so a table of 5 rows shows steps 0 through 4 and opens
        // the pop-up at step 5.
        if (dialogStep >= dialogInfo.GetLength(0))
        {
            ShowNextDialogPopUpPanel();
        }
        else
        {
            string name = dialogInfo[dialogStep, 0];
            string dialog = dialogInfo[dialogStep, 1];

            LoadDialogCharImage(name);        //set Character Image

            // For the three localized names of the gatherer character, the layout is mirrored: the
            // portrait goes on the right (x 253) and the text moves left. Every other speaker gets
            // the portrait on the left. The arrow is placed the same in both cases.
            if (name.Equals("채집꾼 돈") || name.Equals("DON THE GATHERER") || name.Equals("採集家のドン"))
            {
                dpNPCImage.transform.localPosition = new Vector3(253, 0, 15);
                dpNameText.transform.localPosition = new Vector3(-80, 80, 0);
                dpDialogText.transform.localPosition = new Vector3(-78, -34, 0);
                dpArrowImage.transform.localPosition = new Vector3(313, -97, 0);
            }
            else
            {
                dpNPCImage.transform.localPosition = new Vector3(-253, 0, 15);
                dpNameText.transform.localPosition = new Vector3(80, 80, 0);
                dpDialogText.transform.localPosition = new Vector3(78, -34, 0);
                dpArrowImage.transform.localPosition = new Vector3(313, -97, 0);
            }

            dpNameText.text = name;
            dpDialogText.text = dialog;
            // A name starting with "(" marks a narration row, so the name text is blanked; this
            // needs a non-empty name. Effect rows in any of the three languages also start the
            // shake, which advances to the next row by itself.
            if (name.Substring(0, 1).Equals("("))
            {
                dpNameText.text = string.Empty;
                if (name.Equals("(효과)") || name.Equals("(EFFECT)") || name.Equals("(効果)"))
                    StartCoroutine(DoEarthquakeEffect());
            }

            // bFadeIn is false when continuing into the next level from the pop-up, so the panel
            // that is already visible does not fade in again.
            if (dialogStep == 0)
                ShowDialogPanel(bFadeIn);   //Show Dialog Panel
        }
    }

    /// <summary>
    /// Same row handling as ShowStoryDialog, used for infinite-mode episodes; OnDialogNextClicked
    /// calls it when the mode is InfiniteMode.
    /// </summary>
    public void ShowDungeonDialog(bool bFadeIn = true)
    {
        if (dialogStep >= dialogInfo.GetLength(0))
        {
            
            ShowNextDialogPopUpPanel();
        }
        else
        {
            string name = dialogInfo[dialogStep, 0];
            string dialog = dialogInfo[dialogStep, 1];

            LoadDialogCharImage(name);        //set Character Image

            if (name.Equals("채집꾼 돈") || name.Equals("DON THE GATHERER") || name.Equals("採集家のドン"))
            {
                dpNPCImage.transform.localPosition = new Vector3(253, 0, 15);
                dpNameText.transform.localPosition = new Vector3(-80, 80, 0);
                dpDialogText.transform.localPosition = new Vector3(-78, -34, 0);
                dpArrowImage.transform.localPosition = new Vector3(313, -97, 0);
            }
            else
            {
                dpNPCImage.transform.localPosition = new Vector3(-253, 0, 15);
                dpNameText.transform.localPosition = new Vector3(80, 80, 0);
                dpDialogText.transform.localPosition = new Vector3(78, -34, 0);
                dpArrowImage.transform.localPosition = new Vector3(313, -97, 0);
            }

            dpNameText.text = name;
            dpDialogText.text = dialog;
            if (name.Substring(0, 1).Equals("("))
            {
                dpNameText.text = string.Empty;
                if (name.Equals("(효과)") || name.Equals("(EFFECT)") || name.Equals("(効果)"))
                    StartCoroutine(DoEarthquakeEffect());
            } 
            
            if (dialogStep == 0)
                ShowDialogPanel(bFadeIn);   //Show Dialog Panel                
        }
    }

    /// <summary>
    /// Brings in the end-of-dialog pop-up and sets it up either as a yes/no offer to continue or as
    /// a single OK button when nothing follows.
    /// </summary>
    void ShowNextDialogPopUpPanel()
    {
        // A hidden pop-up sits at x -1280, so a non-zero x means it is off-screen; only then is it
        // faded in, so a pop-up already on screen is not faded again.
        if (nextDialogPopUpPanel.transform.localPosition.x != 0f)
            nextDialogPopUpPanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(1f);
        nextDialogPopUpPanel.transform.localPosition = new Vector3(0, -270f, 0);

        if (curDialog == CURRENT_MODE.StoryMode)
        {
            // Works out the level after the current one, with 10 levels per chapter. For example,
            // chapter 2 level 10 gives chapter 3 level 1, so the keys read are "BestMovesC03L01"
            // and "BestMovesC03L01Easy".
            int nextLv = level + 1;
            int nextCh = chapter;

            if (nextLv > 10)
            {
                nextCh++;
                nextLv = 1;
            }

            // True only when neither the normal nor the Easy best-moves key exists for that next
            // level, with -1 as the missing-value default; in that case the completion message is
            // shown.
            bool bMapComplete = (SecuredPlayerPrefs.GetInt("BestMovesC" + nextCh.ToString("D2") + "L" + nextLv.ToString("D2"), -1) == -1
                && SecuredPlayerPrefs.GetInt("BestMovesC" + nextCh.ToString("D2") + "L" + nextLv.ToString("D2") + "Easy", -1) == -1);

            if (bMapComplete)
            {
                //for last next dialog. no more stage.
                txtNextDialogPopUpMsg.text = localString.GetLocalizedStringInEpisodePopUp("EPISODE_COMPLETE_MSG");
                // Completion layout: the continue button is hidden and the close button is
                // centered at x 0 with the yes sprite and OK text.
                nextDialogPopUpPanel.transform.FindChild("ContinueButton").gameObject.SetActive(false);
                txtCloseButton.text = localString.GetLocalizedStringInCommon("COMMON_OK");
                nextDialogPopUpPanel.transform.FindChild("CloseButton").GetComponent<Image>().sprite = sprYesButton;
                nextDialogPopUpPanel.transform.FindChild("CloseButton").transform.localPosition = new Vector3(0, -60, 0);
            }
            else
            {
                // Offer layout: the two buttons are placed at x -150 and 150, with the close
                // button using the no sprite and no text.
                txtNextDialogPopUpMsg.text = localString.GetLocalizedStringInEpisodePopUp("EPISODE_NEXT_MSG");
                nextDialogPopUpPanel.transform.FindChild("ContinueButton").gameObject.SetActive(true);
                nextDialogPopUpPanel.transform.FindChild("CloseButton").transform.localPosition = new Vector3(-150, -60, 0);
                txtCloseButton.text = localString.GetLocalizedStringInCommon("COMMON_NO");
                nextDialogPopUpPanel.transform.FindChild("CloseButton").GetComponent<Image>().sprite = sprNoButton;

                nextDialogPopUpPanel.transform.FindChild("ContinueButton").transform.localPosition = new Vector3(150, -60, 0);
                txtContinueButton.text = localString.GetLocalizedStringInCommon("COMMON_YES");
            }
        }
        else if (curDialog == CURRENT_MODE.InfiniteMode)
        {
            // Counts the '1' characters in the stored GotEpisode flag string. For example,
            // "1101000000000000" gives 3, so after episode 3 the next index is 4, which is above
            // 3, and the completion layout is shown.
            int nextEPIndex = unlockedEPCount + 1;
            string curEPData = SecuredPlayerPrefs.GetString("GotEpisode", "0000000000000000");
            int allEPCount = 0;
            for (int i = 0; i < curEPData.Length; i++)
            {
                if (curEPData.Substring(i, 1).Equals("1"))
                    allEPCount++;
            }
            
            if (nextEPIndex > allEPCount)
            {
                //for last next dialog. no more stage.
                txtNextDialogPopUpMsg.text = localString.GetLocalizedStringInEpisodePopUp("EPISODE_COMPLETE_MSG");
                nextDialogPopUpPanel.transform.FindChild("ContinueButton").gameObject.SetActive(false);
                txtCloseButton.text = localString.GetLocalizedStringInCommon("COMMON_OK");
                nextDialogPopUpPanel.transform.FindChild("CloseButton").GetComponent<Image>().sprite = sprYesButton;
                nextDialogPopUpPanel.transform.FindChild("CloseButton").transform.localPosition = new Vector3(0, -60, 0);
            }
            else
            {
                txtNextDialogPopUpMsg.text = localString.GetLocalizedStringInEpisodePopUp("EPISODE_NEXT_MSG");
                nextDialogPopUpPanel.transform.FindChild("ContinueButton").gameObject.SetActive(true);
                nextDialogPopUpPanel.transform.FindChild("CloseButton").transform.localPosition = new Vector3(-150, -60, 0);
                txtCloseButton.text = localString.GetLocalizedStringInCommon("COMMON_NO");
                nextDialogPopUpPanel.transform.FindChild("CloseButton").GetComponent<Image>().sprite = sprNoButton;

                nextDialogPopUpPanel.transform.FindChild("ContinueButton").transform.localPosition = new Vector3(150, -60, 0);
                txtContinueButton.text = localString.GetLocalizedStringInCommon("COMMON_YES");
            }            
        }
    }

    /// <summary>
    /// Hides the pop-up by moving it to x -1280, the value ShowNextDialogPopUpPanel checks to
    /// decide whether to fade in.
    /// </summary>
    void HideNextDialogPopUpPanel()
    {
        nextDialogPopUpPanel.transform.localPosition = new Vector3(-1280f, -270f, 0);
    }

    /// <summary>
    /// Ends the dialog: both panels are hidden, and then the menu is told through
    /// OnEpisodeDialogClosed. A MenuManager object must be in the scene.
    /// </summary>
    public void OnNextDialogPopUpCloseButtonClicked()
    {
        efManager.PlayEffect(EF.Effect.Close);
        
        HideNextDialogPopUpPanel();
        HideDialogPanel();

        GameObject.Find("MenuManager").GetComponent<MenuScript>().OnEpisodeDialogClosed();
    }


    /// <summary>
    /// Moves on to the following level or episode, using the same level and chapter rollover as the
    /// pop-up, then restarts at row 0. ShowStoryDialog or ShowDungeonDialog is passed false, so the
    /// panel appears without a fade.
    /// </summary>
    public void OnNextDialogPopUpContinueButtonClicked()
    {
        efManager.PlayEffect(EF.Effect.Select);
        HideNextDialogPopUpPanel();

        if (curDialog == CURRENT_MODE.StoryMode)
        {
            level++;
            if (level > 10)
            {
                chapter++;
                level = 1;
            }

            // LoadDialogString runs before dialogStep is reset, and both run before the show call,
            // so row 0 of the new table is what gets displayed.
            LoadDialogString(chapter, level);
            dialogStep = 0;
            ShowStoryDialog(false);
        }
        else if (curDialog == CURRENT_MODE.InfiniteMode)
        {
            unlockedEPCount++;

            LoadDialogString(unlockedEPCount);
            dialogStep = 0;
            ShowDungeonDialog(false);
        }        
    }

    /// <summary>
    /// Disables the panel's Button child so the player cannot skip during the shake. It runs the
    /// shake for three seconds, stops it, turns the button back on and advances one row as if it
    /// had been clicked.
    /// </summary>
    IEnumerator DoEarthquakeEffect()
    {
        dialogPanel.transform.FindChild("Button").gameObject.SetActive(false);
        earthquakeAnimationStep = 0;
        earthquakeVibrateCount = 0;
        timePassedForEarthquakeAnimation = 0f;
        bDoEarthquakeAnimation = true;
        StartCoroutine(EarthquakeAnimationCR());
        yield return new WaitForSeconds(3.0f);
        bDoEarthquakeAnimation = false;

        dialogPanel.transform.FindChild("Button").gameObject.SetActive(true);
        OnDialogNextClicked();
    }

    /// <summary>
    /// Runs once per frame while the flag is set. After the first 0.02 s every frame moves the
    /// panel; the timer resets only when a phase ends. Phases 0 and 2 alternate random offsets of
    /// up to 1.5 and 5.5 units, phase 1 holds still for at least 0.5 s, and phase 3 recenters until
    /// the flag clears.
    /// </summary>
    IEnumerator EarthquakeAnimationCR()
    {
        while (bDoEarthquakeAnimation)
        {
            yield return new WaitForSeconds(0.0f);

            timePassedForEarthquakeAnimation += Time.deltaTime;

            if (timePassedForEarthquakeAnimation >= 0.02f)
            {
                if (earthquakeAnimationStep == 0)
                {
                    earthquakeVibrateCount++;

                    // Even counts pick a negative offset and odd counts a positive one, so the
                    // panel jitters back and forth around its center.
                    if (earthquakeVibrateCount % 2 == 0)
                        GameObject.Find("EpisodeDialogPanel").transform.localPosition = new Vector3(Random.Range(-1.5f, 0.0f), Random.Range(-1.5f, 0.0f));
                    else
                        GameObject.Find("EpisodeDialogPanel").transform.localPosition = new Vector3(Random.Range(1.5f, 0.0f), Random.Range(1.5f, 0.0f));

                    // A phase ends only after more than 10 ticks and at least 1 s in that phase,
                    // so a low frame rate stretches it past one second.
                    if (earthquakeVibrateCount > 10 && timePassedForEarthquakeAnimation >= 1.0f)
                    {
                        earthquakeAnimationStep += 1;
                        earthquakeVibrateCount = 0;
                        timePassedForEarthquakeAnimation = 0f;
                    }
                }
                else if (earthquakeAnimationStep == 1)
                {
                    earthquakeVibrateCount++;

                    if (earthquakeVibrateCount > 10 && timePassedForEarthquakeAnimation >= 0.5f)
                    {
                        earthquakeAnimationStep += 1;
                        earthquakeVibrateCount = 0;
                        timePassedForEarthquakeAnimation = 0f;
                    }
                }
                else if (earthquakeAnimationStep == 2)
                {
                    earthquakeVibrateCount++;

                    if (earthquakeVibrateCount % 2 == 0)
                        GameObject.Find("EpisodeDialogPanel").transform.localPosition = new Vector3(Random.Range(-5.5f, 0.0f), Random.Range(-5.5f, 0.0f));
                    else
                        GameObject.Find("EpisodeDialogPanel").transform.localPosition = new Vector3(Random.Range(5.5f, 0.0f), Random.Range(5.5f, 0.0f));

                    if (earthquakeVibrateCount > 10 && timePassedForEarthquakeAnimation >= 1.0f)
                    {
                        earthquakeAnimationStep += 1;
                        earthquakeVibrateCount = 0;
                        timePassedForEarthquakeAnimation = 0f;
                    }
                }
                else if (earthquakeAnimationStep == 3)
                {
                    GameObject.Find("EpisodeDialogPanel").transform.localPosition = Vector3.zero;
                }

            }
        }
    }

    /// <summary>
    /// Fills the four portrait frames for a speaker name in any of the three languages and shows
    /// the current frame. The gatherer character has four distinct frames; every other speaker gets
    /// two, copied into slots 2 and 3, so the cycle runs 0,1,0,1.
    /// </summary>
    void LoadDialogCharImage(string charName)
    {
        switch (charName)
        {
            case "주교 램지":
            case "CARDINAL RAMSEY":
            case "司教ラムジー":
                dpNPCSpr[0] = (charSprites.sprNPCPriest[0]);
                dpNPCSpr[1] = (charSprites.sprNPCPriest[1]);
                break;

            case "채집꾼 돈":
            case "DON THE GATHERER":
            case "採集家のドン":
                dpNPCSpr[0] = (charSprites.sprHero[0]);
                dpNPCSpr[1] = (charSprites.sprHero[1]);
                dpNPCSpr[2] = (charSprites.sprHero[2]);
                dpNPCSpr[3] = (charSprites.sprHero[3]);
                break;

            case "사과":
            case "APPLE":
            case "リンゴ":
                dpNPCSpr[0] = (charSprites.sprNPCApple[0]);
                dpNPCSpr[1] = (charSprites.sprNPCApple[1]);
                break;

            case "기사 스티브":
            case "SIR STEVE":
            case "記事スティーブ":
                dpNPCSpr[0] = (charSprites.sprNPCKnight[0]);
                dpNPCSpr[1] = (charSprites.sprNPCKnight[1]);
                break;

            case "마스터 마이클":
            case "MASTER MICHAEL":
            case "マスターマイケル":
                dpNPCSpr[0] = (charSprites.sprNPCMaster[0]);
                dpNPCSpr[1] = (charSprites.sprNPCMaster[1]);
                break;

            case "고블린":
            case "GOBLIN":
            case "ゴブリン":
                dpNPCSpr[0] = (charSprites.sprNPCGoblin[0]);
                dpNPCSpr[1] = (charSprites.sprNPCGoblin[1]);
                break;

            case "공주 메리":
            case "PRINCESS MARY":
            case "プリンセスメリー":
                dpNPCSpr[0] = (charSprites.sprNPCPrincess[0]);
                dpNPCSpr[1] = (charSprites.sprNPCPrincess[1]);
                break;

            case "디먼":
            case "DEMON":
            case "デーモン":
                dpNPCSpr[0] = (charSprites.sprNPCDemon[0]);
                dpNPCSpr[1] = (charSprites.sprNPCDemon[1]);
                break;

            case "소녀":
            case "GIRL":
            case "少女":
                dpNPCSpr[0] = (charSprites.sprNPCGirl[0]);
                dpNPCSpr[1] = (charSprites.sprNPCGirl[1]);
                break;

            case "소녀의 시신":
            case "GIRL CORPSE":
            case "少女の遺体":
                dpNPCSpr[0] = (charSprites.sprNPCGirlDead[0]);
                // Both frames use the first sprite, so this portrait stays still while the frames
                // cycle.
                dpNPCSpr[1] = (charSprites.sprNPCGirlDead[0]);
                break;

            // Unknown, system and effect speakers get the transparent sprite, so no portrait
            // shows.
            case "?":
            case "(시스템)":
            case "(SYSTEM)":
            case "（システム）":
            case "(효과)":
            case "(EFFECT)":
            case "(効果)":
                dpNPCSpr[0] = (charSprites.sprAlpha);
                dpNPCSpr[1] = (charSprites.sprAlpha);
                break;

            case "고불러":
            case "GOBBLER":
            case "ゴブリナ":
                dpNPCSpr[0] = (charSprites.sprNPCGobler[0]);
                dpNPCSpr[1] = (charSprites.sprNPCGobler[1]);
                break;

            case "수염없는 마스터 마이클":
            case "BEARDLESS MASTER MICHAEL":
            case "ひげのないマスターマイケル":
                dpNPCSpr[0] = (charSprites.sprNPCMasterNo[0]);
                dpNPCSpr[1] = (charSprites.sprNPCMasterNo[1]);
                break;

            case "수염없는 사과":
            case "BEARDLESS APPLE":
            case "ひげのないリンゴ":
                dpNPCSpr[0] = (charSprites.sprNPCAppleNo[0]);
                dpNPCSpr[1] = (charSprites.sprNPCAppleNo[1]);
                break;

            case "에코":
            case "ECO":
            case "エコ":
                dpNPCSpr[0] = (charSprites.sprNPCEco[0]);
                dpNPCSpr[1] = (charSprites.sprNPCEco[1]);
                break;

            case "크리쳐":
            case "CREATURE":
            case "クリーチャー":
                dpNPCSpr[0] = (charSprites.sprNPCCreature[0]);
                dpNPCSpr[1] = (charSprites.sprNPCCreature[1]);
                break;

            // An unlisted name leaves the frames from the previous speaker in place.
            default:
                break;
        }

        if (!charName.Equals("채집꾼 돈") && !charName.Equals("DON THE GATHERER") && !charName.Equals("採集家のドン"))
        {
            dpNPCSpr[2] = dpNPCSpr[0];
            dpNPCSpr[3] = dpNPCSpr[1];
        }

        // Goblin-type speakers are turned 180 degrees about Y to face the other way; every other
        // speaker is reset to no rotation.
        if (charName.Equals("고블린") || charName.Equals("고불러") || charName.Equals("GOBLIN") || charName.Equals("GOBBLER") || charName.Equals("ゴブリン") || charName.Equals("ゴブリナ"))
            dpNPCImage.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
        else
            dpNPCImage.transform.localEulerAngles = new Vector3(0f, 0f, 0f);

        // Shows the frame the animation is on now, so the new speaker joins the running cycle
        // instead of restarting it.
        dpNPCImage.sprite = dpNPCSpr[NPCAnimationIndex];
    }

    /// <summary>
    /// Called by the panel's next button and at the end of the shake; it advances one row and shows
    /// it for the current mode.
    /// </summary>
    public void OnDialogNextClicked()
    {
        dialogStep++;

        if (curDialog == CURRENT_MODE.StoryMode)
        {            
            ShowStoryDialog(true);
        }
        else if (curDialog == CURRENT_MODE.InfiniteMode)
        {
            ShowDungeonDialog(true);
        }
    }

    void OnStoryDialogNextClicked()
    {
        dialogStep++;        
        ShowStoryDialog(true);
    }

    /// <summary>
    /// Moves the panel on screen, optionally fades it in over 0.5 s, and starts the arrow flicker
    /// and the portrait animation if the animation is not already running.
    /// </summary>
    public void ShowDialogPanel(bool bFadeIn = true)
    {
        //turn on panel
        dialogPanel.transform.localPosition = Vector3.zero;

        //turn on dialog
        if (bFadeIn)
            dialogPanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(0.5f);

        //flick arrow
        dpArrowImage.GetComponent<Flicker>().RunFlickerScript();
        if(!isShowingDialogPanel)
            StartCoroutine(ShowingDialogCR());
    }

    /// <summary>
    /// Every 0.2 s it moves to the next of the four portrait frames, so a full cycle takes 0.8 s.
    /// It stops once HideDialogPanel clears the flag.
    /// </summary>
    IEnumerator ShowingDialogCR()
    {
        isShowingDialogPanel = true;
        timePassedForDialogPanelAnimation = 0f;

        while(isShowingDialogPanel)
        {
            yield return new WaitForSeconds(0f);

            timePassedForDialogPanelAnimation += Time.deltaTime;

            if (timePassedForDialogPanelAnimation >= 0.2f)
            {
                timePassedForDialogPanelAnimation = 0f;
                NPCAnimationIndex++;

                if (NPCAnimationIndex >= 4)
                    NPCAnimationIndex = 0;

                dpNPCImage.sprite = dpNPCSpr[NPCAnimationIndex];
            }
        }        
    }

    /// <summary>
    /// Hides the panel by moving it to y -2560, and stops both the portrait loop and the arrow
    /// flicker.
    /// </summary>
    public void HideDialogPanel()
    {
        //turn off panel animation
        isShowingDialogPanel = false;

        //turn off panel
        dialogPanel.transform.localPosition = new Vector3(0, -2560f, 0);

        //stop flick arrow
        dpArrowImage.GetComponent<Flicker>().StopFlickerScript();
    }

    /// <summary>
    /// Loads the story dialog table for a chapter and level in the stored language, where KO and JP
    /// are matched and anything else falls back to EN. It then records the chapter, level and story
    /// mode that the show and pop-up methods depend on.
    /// </summary>
    public void LoadDialogString(int ch, int lv)
    {
        int curLanguage = SecuredPlayerPrefs.GetString("Language", "EN").Equals("KO") ? (int)LANGUAGE.KO : SecuredPlayerPrefs.GetString("Language", "EN").Equals("JP") ? (int)LANGUAGE.JP : (int)LANGUAGE.EN;

        if (curLanguage == (int)LANGUAGE.KO)
            dialogInfo = commonDialog.GetStoryModeDialogStringKO(ch, lv);
        else if (curLanguage == (int)LANGUAGE.EN)
            dialogInfo = commonDialog.GetStoryModeDialogStringEN(ch, lv);
        else if (curLanguage == (int)LANGUAGE.JP)
            dialogInfo = commonDialog.GetStoryModeDialogStringJP(ch, lv);

        chapter = ch;
        level = lv;
        curDialog = CURRENT_MODE.StoryMode;
    }

    /// <summary>
    /// Loads an infinite-mode episode table by its index in the stored language, then records that
    /// index and switches to infinite mode.
    /// </summary>
    public void LoadDialogString(int unlockedEpisodeCount)
    {
        int curLanguage = SecuredPlayerPrefs.GetString("Language", "EN").Equals("KO") ? (int)LANGUAGE.KO : SecuredPlayerPrefs.GetString("Language", "EN").Equals("JP") ? (int)LANGUAGE.JP : (int)LANGUAGE.EN;

        if (curLanguage == (int)LANGUAGE.KO)
            dialogInfo = commonDialog.GetDungeonModeDialogStringKO(unlockedEpisodeCount);
        else if (curLanguage == (int)LANGUAGE.EN)
            dialogInfo = commonDialog.GetDungeonModeDialogStringEN(unlockedEpisodeCount);
        else if (curLanguage == (int)LANGUAGE.JP)
            dialogInfo = commonDialog.GetDungeonModeDialogStringJP(unlockedEpisodeCount);

        unlockedEPCount = unlockedEpisodeCount;
        curDialog = CURRENT_MODE.InfiniteMode;
    }
}
