/*
 * Runs the start, continue and treasure-reward flow of the dungeon mode, keeping the run's state
 * in SecuredPlayerPrefs. A new start resets saved progress only when the saved start type is
 * NewGame, logs the start type and a play event to Unity Analytics, raises the play count and asks
 * gameInfo to load the saved room. CheckSetMapInfoFinished then waits for that load, rebuilds the
 * monster images under the MonsterAs, MonsterBs and MonsterCs parents and draws the map. Life and
 * sword counts are capped at 5 with the hair band and at 3 without it. DrawLifeSwordGold may open
 * the treasure panel, and OnTreasureRewardVideoFinished grants a random life, sword or gold
 * reward.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class InfiniteModeScene : MonoBehaviour
{
    /// <summary>
    /// Puts the saved run back in room A1 with full life and sword counts and saves at once, so the
    /// later read of InfiniteRoomName in StartNewGameWithGameObjectsInitialized sees A1.
    /// </summary>
    public void ResetVariablesWhenGameOver()
    {
        SecuredPlayerPrefs.SetString("InfiniteRoomName", "A1");
        SecuredPlayerPrefs.SetInt("InfiniteLifeCount", (bHairBandPurchased == true) ? 5 : 3);
        SecuredPlayerPrefs.SetInt("InfiniteSwordCount", (bHairBandPurchased == true) ? 5 : 3);
        SecuredPlayerPrefs.Save();

        bDoHeroHitByMonsterAnimation = false;
    }

    private void StartNewGame() {
        // The start sequence runs as a coroutine because the map load it starts is finished over
        // later frames.
        StartCoroutine(StartNewGameWithGameObjectsInitialized());
    }
    
    private System.Collections.IEnumerator StartNewGameWithGameObjectsInitialized()
    {
        // A missing key counts as NewGame, so a first run also resets; Continue, Resurrect and
        // Portal keep the saved room and counts.
        if (SecuredPlayerPrefs.GetInt("InfiniteStart", (int)StartType.NewGame) == (int)StartType.NewGame)
        {
            ResetVariablesWhenGameOver();
        }

        // Logging new game start count
        dict.Clear();
        // Turns the saved start type into the game_started_by label; any value outside the four
        // known types is logged as "undefined".
        switch (SecuredPlayerPrefs.GetInt("InfiniteStart", (int)StartType.NewGame))
        {
            case (int)StartType.Continue:
                dict["game_started_by"] = "continue";
                break;
            case (int)StartType.NewGame:
                dict["game_started_by"] = "new_game";
                break;
            case (int)StartType.Resurrect:
                dict["game_started_by"] = "resurrected";
                break;
            case (int)StartType.Portal:
                dict["game_started_by"] = "portal";
                break;
            default:
                dict["game_started_by"] = "undefined";
                break;
        }
        // dict is shared with IncreasePlayCount, which clears it again before its own event.
        UnityEngine.Analytics.Analytics.CustomEvent("DungeonModePlayed", dict);
        bDoTreasureRewardsEffect	= false;
        // Stops every coroutine on this behaviour, such as a running treasure panel effect;
        // CheckSetMapInfoFinished is started after this call, so it is not stopped here.
        StopAllCoroutines();
             
        // Clears any queued move and the moving flag so input for the new run starts from rest.
        nextMove			= InfiniteModeScene.DIRECTION.Undefined;
        isMoving			= false;

        gameInfo.IsMonsterArrFinished = false;

        // The room name defaults to A1 when nothing is saved; the load is only known to be done
        // through gameInfo.bSetMapInfoFinished, which CheckSetMapInfoFinished polls.
        gameInfo.SetMapInfo(SecuredPlayerPrefs.GetString("InfiniteRoomName", "A1"));
        gameInfo.IsMonsterArrFinished = false;
        StartCoroutine(CheckSetMapInfoFinished());

        // Runs for every start type, including continue, resurrect and portal.
        IncreasePlayCount();

        yield return null;
    }
    /**Increases the total play count of DungeonMode. Mind the max value.*/
    private void IncreasePlayCount()
    {
        int playCount = GetPlayCount();
        // Caps the stored count: 99,999,999 becomes 100,000,000, and 100,000,000 stays at
        // 100,000,000.
        playCount = (playCount >= 100000000) ? 100000000 : playCount + 1;
        SecuredPlayerPrefs.SetInt("DungeonModePlayCount", playCount);
        SecuredPlayerPrefs.Save();
        dict.Clear();
        dict["game_mode"] = "dungeon";
        // Sends a separate GamePlayed event tagged with game_mode "dungeon", after the start-type
        // entry has been cleared from dict.
        UnityEngine.Analytics.Analytics.CustomEvent("GamePlayed", dict);
    }
    /**Gets the total play count of DungeonMode.*/
    private int GetPlayCount()
    {
        return SecuredPlayerPrefs.GetInt("DungeonModePlayCount", 0);
    }

    private System.Collections.IEnumerator CheckSetMapInfoFinished() {
        // The loading panel stays up until every monster image has been rebuilt, and is hidden
        // near the end of this method.
        loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();

        float   timePassed = 0.0f;
        // WaitForSeconds(0) resumes on the next frame, so the flag is checked once per frame until
        // SetMapInfo reports it is done.
        while (gameInfo.bSetMapInfoFinished == false)
        {
            yield return new WaitForSeconds(0);
            timePassed += Time.deltaTime;
        }
        timePassed += Time.deltaTime;

        // Frame animation is paused while the monster images are torn down and rebuilt, and it is
        // turned back on only as the last step.
        bDoFrameAnimation = false;

        yield return new WaitForEndOfFrame();

        //initializing variables and objects related to jelly and monster skills menats effecting multiple blocks
		Transform   objParent = GameObject.Find("MonsterAs").transform;
		// Destroy takes effect at the end of the frame, so the children are still counted until
		// then; the wait loop below covers that delay.
		int         childrenCnt = objParent.childCount;
		for (int i = childrenCnt - 1; i >= 0; i--)
			Destroy(objParent.GetChild(i).gameObject);
        
		objParent = GameObject.Find("MonsterBs").transform;
		childrenCnt = objParent.childCount;
		for (int i = childrenCnt - 1; i >= 0; i--)
			Destroy(objParent.GetChild(i).gameObject);

		objParent = GameObject.Find("MonsterCs").transform;
		childrenCnt = objParent.childCount;
		for (int i = childrenCnt - 1; i >= 0; i--)
			Destroy(objParent.GetChild(i).gameObject);
        
        // Waits until all three parents are empty, so the new images added below never share a
        // parent with old ones still being destroyed.
        while (GameObject.Find("MonsterAs").transform.childCount > 0
               || GameObject.Find("MonsterBs").transform.childCount > 0
               || GameObject.Find("MonsterCs").transform.childCount > 0
        ) {
            yield return new WaitForSeconds(0);
        }
        
        // Array sizes come from the counts loaded by SetMapInfo; a count of zero gives empty
        // arrays and skips that monster type's loop.
        monsterAImages					= new Image[gameInfo.monsterACount];
		monsterALowerMaskImageParent	= new Image[gameInfo.monsterACount];
		monsterALowerMaskImage			= new Image[gameInfo.monsterACount];
		monsterALowerMaskBGImage		= new Image[gameInfo.monsterACount];

        monsterBImages					= new Image[gameInfo.monsterBCount];
		monsterBLowerMaskImageParent	= new Image[gameInfo.monsterBCount];
		monsterBLowerMaskImage			= new Image[gameInfo.monsterBCount];
		monsterBLowerMaskBGImage		= new Image[gameInfo.monsterBCount];
        
        isMonsterBMoving				= new bool[gameInfo.monsterBCount];

        monsterCImages					= new Image[gameInfo.monsterCCount];
		monsterCLowerMaskImageParent	= new Image[gameInfo.monsterCCount];
		monsterCLowerMaskImage			= new Image[gameInfo.monsterCCount];
		monsterCLowerMaskBGImage		= new Image[gameInfo.monsterCCount];
        
        monsterCInfiniteImage			= new Image[gameInfo.monsterCCount];
        monsterCInfiniteLoopCount		= new int[gameInfo.monsterCCount];

        isMonsterCMoving				= new bool[gameInfo.monsterCCount];
        isMonsterCMovingOnEmpty			= new bool[gameInfo.monsterCCount];
        
        bDoMonsterCStopAnimation		= new bool[gameInfo.monsterCCount];
        timePassedForMonsterCStopAnimation = new float[gameInfo.monsterCCount];
        MonsterCStopAnimationStep		= new int[gameInfo.monsterCCount];
        MonsterCStopOverMoveCount		= new int[gameInfo.monsterCCount];
        
        // Clones copy the template's active state, so the mask template is switched on while
        // cloning and switched off again afterwards.
        maskImageTemplate.SetActive(true);
        for (int i = 0; i < gameInfo.monsterACount; i++)
        {
            // Starts fully transparent with sprAlpha; since SetParent is called with false, the
            // given vector (-732.5, 352.5) becomes the local position under MonsterAs.
            monsterAImages[i] = Instantiate(imageTemplate.gameObject, new Vector3(-732.5f, 352.5f, 0), Quaternion.identity).GetComponent<Image>();
            // D2 pads the index to two digits, so index 3 gives "MonsterAImage03".
            monsterAImages[i].name = "MonsterAImage" + i.ToString("D2");
            monsterAImages[i].transform.SetParent(GameObject.Find("MonsterAs").transform, false);
            monsterAImages[i].sprite = objSprites.sprAlpha;

            // The lower mask sits 45 units below the main image (y 307.5 against 352.5).
            monsterALowerMaskImageParent[i] = Instantiate(maskImageTemplate, new Vector3(-732.5f, 307.5f, 0), Quaternion.identity).GetComponent<Image>();
            monsterALowerMaskImageParent[i].name = "MonsterALowerMaskImage" + i.ToString("D2");
            monsterALowerMaskImageParent[i].transform.SetParent(GameObject.Find("MonsterAs").transform, false);
			// MaskImage and MaskBGImage must exist as direct children of the mask template, or
			// GetComponent runs on a missing transform.
			monsterALowerMaskImage[i] = monsterALowerMaskImageParent[i].transform.FindChild("MaskImage").GetComponent<Image>();
			monsterALowerMaskBGImage[i] = monsterALowerMaskImageParent[i].transform.FindChild("MaskBGImage").GetComponent<Image>();
        }
        for (int i = 0; i < gameInfo.monsterBCount; i++)
        {
            monsterBImages[i] = Instantiate(imageTemplate.gameObject, new Vector3(-732.5f, 352.5f, 0), Quaternion.identity).GetComponent<Image>();
            monsterBImages[i].name = "MonsterBImage" + i.ToString("D2");
            monsterBImages[i].transform.SetParent(GameObject.Find("MonsterBs").transform, false);
            monsterBImages[i].sprite = objSprites.sprAlpha;
            // Monster B is the only A/B type with a movement flag, and each flag starts false.
            isMonsterBMoving[i] = false;

            monsterBLowerMaskImageParent[i] = Instantiate(maskImageTemplate, new Vector3(-732.5f, 307.5f, 0), Quaternion.identity).GetComponent<Image>();
            monsterBLowerMaskImageParent[i].name = "MonsterBLowerMaskImage" + i.ToString("D2");
            monsterBLowerMaskImageParent[i].transform.SetParent(GameObject.Find("MonsterBs").transform, false);
			monsterBLowerMaskImage[i] = monsterBLowerMaskImageParent[i].transform.FindChild("MaskImage").GetComponent<Image>();
			monsterBLowerMaskBGImage[i] = monsterBLowerMaskImageParent[i].transform.FindChild("MaskBGImage").GetComponent<Image>();

        }
        for (int i = 0; i < gameInfo.monsterCCount; i++)
        {
            // Each monster C also gets an image under CharacterInfinite, named without padding, so
            // index 3 gives "MonsterCInfiniteImage3".
            monsterCInfiniteImage[i] = Instantiate(imageTemplate.gameObject, new Vector3(-732.5f, 352.5f, 0), Quaternion.identity).GetComponent<Image>();
            monsterCInfiniteImage[i].name = "MonsterCInfiniteImage" + i.ToString();
            monsterCInfiniteImage[i].transform.SetParent(GameObject.Find("CharacterInfinite").transform, false);
            monsterCInfiniteImage[i].sprite = objSprites.sprAlpha;
            monsterCInfiniteLoopCount[i] = 0;
            isMonsterCMoving[i] = false;
            isMonsterCMovingOnEmpty[i] = false;
            
            monsterCImages[i] = Instantiate(imageTemplate.gameObject, new Vector3(-732.5f, 352.5f, 0), Quaternion.identity).GetComponent<Image>();
            monsterCImages[i].name = "MonsterCImage" + i.ToString("D2");
            monsterCImages[i].transform.SetParent(GameObject.Find("MonsterCs").transform, false);
            monsterCImages[i].sprite = objSprites.sprAlpha;
            
            monsterCLowerMaskImageParent[i] = Instantiate(maskImageTemplate, new Vector3(-732.5f, 307.5f, 0), Quaternion.identity).GetComponent<Image>();
            monsterCLowerMaskImageParent[i].name = "MonsterCLowerMaskImage" + i.ToString("D2");
			monsterCLowerMaskImageParent[i].transform.SetParent(GameObject.Find("MonsterCs").transform, false);
			monsterCLowerMaskImage[i] = monsterCLowerMaskImageParent[i].transform.FindChild("MaskImage").GetComponent<Image>();
			monsterCLowerMaskBGImage[i] = monsterCLowerMaskImageParent[i].transform.FindChild("MaskBGImage").GetComponent<Image>();
            
            // Resets the stop-animation state of each monster C so none carries steps or timing
            // over from an earlier map.
            bDoMonsterCStopAnimation[i] = false;
            timePassedForMonsterCStopAnimation[i] = 0.0f;
            MonsterCStopAnimationStep[i] = 0;
            MonsterCStopOverMoveCount[i] = 0;
        }
        
        // Set only after every array is filled, so code elsewhere that checks it sees complete
        // arrays.
        gameInfo.IsMonsterArrFinished = true;

        // Switching the template off again keeps the template itself from showing in the scene.
        maskImageTemplate.SetActive(false);
        loadingPanel.GetComponent<LoadingScript>().StopLoadingPanelImmediate();

        // Allows the treasure panel again for this run; DrawLifeSwordGold checks this flag before
        // opening it.
        bTreasureRewardPassed = false;

        // The map is drawn only after all monster arrays exist, because the arrays filled above
        // are complete only at this point.
        DrawGameMap(true);

        // The hero is placed on the map's start cell and shown as transparent until animation
        // resumes.
        gameInfo.charPos.Y = gameInfo.startPos.Y;
        gameInfo.charPos.X = gameInfo.startPos.X;
        characterInfiniteImage.sprite = objSprites.sprAlpha;
        for (int i = 0; i < gameInfo.monsterCCount; i++)
        {
            monsterCInfiniteImage[i].sprite = objSprites.sprAlpha;
            
            // Resets each monster C image to unit scale, so scale changes from an earlier run are
            // dropped.
            monsterCImages[i].gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        bDoFrameAnimation = true;
    }

    // 1: show, 0: hide
    public void OnFSBShowToggleClicked()
    {
        // Flips FSBShow between 1 and 0, treating a missing key as 1 (shown).
        if (SecuredPlayerPrefs.GetInt("FSBShow", 1) == 1)
        {
            SecuredPlayerPrefs.SetInt("FSBShow", 0);
        }
        else {
            SecuredPlayerPrefs.SetInt("FSBShow", 1);
        }
        SecuredPlayerPrefs.Save();

        // Redraws only cells inside the current map bounds whose stoneInfo is longer than three
        // characters and ends in "FSB", so "12FSB" matches but "FSB" alone does not.
        if (SecuredPlayerPrefs.GetInt("FSBShow", 1) == 0)
        {
            for (int i = gameInfo.mapTopIdx; i <= gameInfo.mapBottomIdx; i++)
            {
                for (int j = gameInfo.mapLeftIdx; j <= gameInfo.mapRightIdx; j++)
                {
                    if (gameInfo.stoneInfo[i, j].Length > 3 && gameInfo.stoneInfo[i, j].Substring(gameInfo.stoneInfo[i, j].Length - 3, 3).Equals("FSB"))
                    {
                        // Hiding blanks both the cell sprite and its Text child.
                        objImages[i, j].sprite = objSprites.sprAlpha;
                        objImages[i, j].transform.FindChild("Text").GetComponent<Text>().text = "";
                    }
                }
            }
        }
        else
        {
            for (int i = gameInfo.mapTopIdx; i <= gameInfo.mapBottomIdx; i++)
            {
                for (int j = gameInfo.mapLeftIdx; j <= gameInfo.mapRightIdx; j++)
                {
                    if (gameInfo.stoneInfo[i, j].Length > 3 && gameInfo.stoneInfo[i, j].Substring(gameInfo.stoneInfo[i, j].Length - 3, 3).Equals("FSB"))
                    {
                        // Showing redraws the sprite from mapInfo and puts the whole stoneInfo
                        // string back into the Text child.
                        DrawSpriteAtPosition(gameInfo.mapInfo[i, j], i, j, false);
                        objImages[i, j].transform.FindChild("Text").GetComponent<Text>().text = gameInfo.stoneInfo[i, j];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resumes on the map already loaded without reloading it: the map is redrawn, the hero goes
    /// back to the start cell, coroutines are stopped and move state is cleared.
    /// </summary>
    private void ContinueGame()
    {
        DrawGameMap(false);

        gameInfo.charPos.Y      = gameInfo.startPos.Y;
        gameInfo.charPos.X      = gameInfo.startPos.X;
        characterInfiniteImage.sprite = objSprites.sprAlpha;

        bDoTreasureRewardsEffect	= false;
        StopAllCoroutines();
         
        bDoHeroHitByMonsterAnimation = false;
        nextMove        = InfiniteModeScene.DIRECTION.Undefined;
        
        // Frame animation is turned back on before isMoving is cleared, as the last steps after
        // the coroutines are stopped.
        bDoFrameAnimation = true;
        isMoving        = false;
    }

    private Vector3 GetPositionByGameMapIndex(int y, int x) {
        // Cells are 54 units apart, with cell (0,0) at (-405.5, 307.5); for y=2, x=3 this gives
        // (-405+162-0.5, 308-108-0.5) = (-243.5, 199.5).
        Vector3		retVec = new Vector3(-405 + 54 * x - 0.5f, 308 - 54 * y - 0.5f, 0.0f);
        return retVec;
    }

    private void DrawLifeSwordGold()
    {
        // Missing keys read as 0 here, unlike the reset, which writes the full maximum.
        int			lifeCount			= SecuredPlayerPrefs.GetInt("InfiniteLifeCount", 0);
        int			swordCount			= SecuredPlayerPrefs.GetInt("InfiniteSwordCount", 0);
        int			maxLifeSwordCount   = (bHairBandPurchased == true) ? 5 : 3;
        
        // Clamps both counts to 0..max and writes them back, so a count saved as 7 without the
        // hair band is stored as 3.
        if (lifeCount > maxLifeSwordCount)	lifeCount = maxLifeSwordCount;
        if (swordCount > maxLifeSwordCount)	swordCount = maxLifeSwordCount;

        if (lifeCount < 0)  lifeCount = 0;
        if (swordCount < 0) swordCount = 0;

        SecuredPlayerPrefs.SetInt("InfiniteLifeCount", lifeCount);
        SecuredPlayerPrefs.SetInt("InfiniteSwordCount", swordCount);
        SecuredPlayerPrefs.Save();

        GameObject  []	objsRemainLives		= new GameObject[maxLifeSwordCount];
        GameObject  []	objsRemainSwords	= new GameObject[maxLifeSwordCount];
        
        // Slots QuestPanelItem1 up to the maximum are painted full for the first count and empty
        // (the 00 sprites) for the rest, and the last slot uses the Max variant; with max 3 and 2
        // lives, items 1 and 2 get sprLife and item 3 gets sprLifeMax00.
        for (int i = 0; i < lifeCount; i++) {
            objsRemainLives[i] = GameObject.Find("Q2Panel").transform.FindChild("QuestPanelItem" + (i + 1).ToString()).gameObject;
            if (i == (maxLifeSwordCount - 1))	objsRemainLives[i].GetComponent<Image>().sprite = dungeonSprites.sprLifeMax;
            else								objsRemainLives[i].GetComponent<Image>().sprite = dungeonSprites.sprLife;
        }
        for (int i = lifeCount; i < maxLifeSwordCount; i++) {
            objsRemainLives[i] = GameObject.Find("Q2Panel").transform.FindChild("QuestPanelItem" + (i + 1).ToString()).gameObject;
            if (i == (maxLifeSwordCount - 1))	objsRemainLives[i].GetComponent<Image>().sprite = dungeonSprites.sprLifeMax00;
            else								objsRemainLives[i].GetComponent<Image>().sprite = dungeonSprites.sprLife00;
        }
        for (int i = 0; i < swordCount; i++) {
			objsRemainSwords[i] = GameObject.Find("Q3Panel").transform.FindChild("QuestPanelItem" + (i + 1).ToString()).gameObject;
            if (i == (maxLifeSwordCount - 1))	objsRemainSwords[i].GetComponent<Image>().sprite = dungeonSprites.sprSwordMax;
            else								objsRemainSwords[i].GetComponent<Image>().sprite = dungeonSprites.sprSword;
        }
        for (int i = swordCount; i < maxLifeSwordCount; i++) {
            objsRemainSwords[i] = GameObject.Find("Q3Panel").transform.FindChild("QuestPanelItem" + (i + 1).ToString()).gameObject;
            if (i == (maxLifeSwordCount - 1))	objsRemainSwords[i].GetComponent<Image>().sprite = dungeonSprites.sprSwordMax00;
            else								objsRemainSwords[i].GetComponent<Image>().sprite = dungeonSprites.sprSword00;
        }
        
        // The gold box text shows the current gold value from util.
        txtGoldBoxCurrentHave.text = util.GetGold().ToString();

        // The panel is offered only when both counts are below the maximum, no reward was handled
        // this run and an ad is ready. In every other case the effect flag is cleared, which also
        // ends a running panel loop.
        if (lifeCount < maxLifeSwordCount && swordCount < maxLifeSwordCount && bTreasureRewardPassed == false && unityAdsManager.IsReady() == true)
        {
            StartCoroutine(ShowTreasureRewardPanelCR());
        }
        else {
            bDoTreasureRewardsEffect = false;
        }
    }
    
    private System.Collections.IEnumerator ShowTreasureRewardPanelCR()
    {
        // A second start while the effect runs returns at once; the flag is set before the first
        // wait, so a repeat call during the 5-second delay is also refused.
        if (bDoTreasureRewardsEffect == true) yield break;

        bDoTreasureRewardsEffect = true;

        // The panel appears 5 seconds after the call and fades in over 0.5 seconds; the effect
        // timers below count from this point.
        yield return new WaitForSeconds(5.0f);
        goTreasureRewardsPanel.SetActive(true);
        goTreasureRewardsPanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(0.5f);

        Image   imgTreasureReward   = goTreasureRewardsPanel.transform.FindChild("TreasureRewardImage").GetComponent<Image>();
        Image   imgEffect1 = goTreasureRewardsPanel.transform.FindChild("MiniEffectImage1").GetComponent<Image>();
        Image   imgEffect2 = goTreasureRewardsPanel.transform.FindChild("MiniEffectImage2").GetComponent<Image>();
        imgEffect1.transform.localPosition = new Vector3(-132f, -7.5f);
        imgEffect2.transform.localPosition = new Vector3(-132f, -7.5f);

        float newImage1z = imgEffect1.transform.localEulerAngles.z;
        float newImage2z = imgEffect2.transform.localEulerAngles.z;
        
        float   timePassedForTreasureRewardsEffect = 0.0f;
        float   timePassedForTreasureRewardsTotal = 0.0f;
        int     treasureRewardVibrateIdx = 1;

        while (bDoTreasureRewardsEffect)
        {
            yield return new WaitForSeconds(0);

            timePassedForTreasureRewardsEffect += Time.deltaTime;
            timePassedForTreasureRewardsTotal += Time.deltaTime;

            // Effects advance only after at least 0.02 seconds have built up, so each step is
            // paced by time and not by frame rate.
            if (timePassedForTreasureRewardsEffect < 0.02f) { }
            else if (timePassedForTreasureRewardsTotal < 7.0f)
            {
                timePassedForTreasureRewardsEffect = 0.0f;
                
                newImage1z = imgEffect1.transform.localEulerAngles.z;
                newImage2z = imgEffect2.transform.localEulerAngles.z;

                // During the first 7 seconds the two effect images spin in opposite directions by
                // 5 degrees per step.
                imgEffect1.transform.localEulerAngles = new Vector3(0, 0, newImage1z + 5.0f);
                imgEffect2.transform.localEulerAngles = new Vector3(0, 0, newImage2z - 5.0f);
            }
            else if (timePassedForTreasureRewardsTotal < 10.0f)
            {
                timePassedForTreasureRewardsEffect = 0.0f;

                newImage1z = imgEffect1.transform.localEulerAngles.z;
                newImage2z = imgEffect2.transform.localEulerAngles.z;

                imgEffect1.transform.localEulerAngles = new Vector3(0, 0, newImage1z + 2.5f);
                imgEffect2.transform.localEulerAngles = new Vector3(0, 0, newImage2z - 2.5f);

                // From 7 to 10 seconds the spin halves to 2.5 degrees and the reward image shakes:
                // the index alternates 1 and -1, moving x by -2.5 then +2.5, so two steps leave it
                // where it started.
                imgTreasureReward.transform.localPosition = new Vector3(imgTreasureReward.transform.localPosition.x - 2.5f * treasureRewardVibrateIdx, imgTreasureReward.transform.localPosition.y);
                treasureRewardVibrateIdx *= -1;
            }
            else if (timePassedForTreasureRewardsTotal >= 10.0f)
            {
                timePassedForTreasureRewardsEffect = 0.0f;
                
                // After 10 seconds the loop ends by itself and the reward counts as passed for
                // this run, so DrawLifeSwordGold will not offer it again.
                bDoTreasureRewardsEffect = false;
                bTreasureRewardPassed = true;
            }
        }

        // Reached whenever the loop ends, whether by timeout or because another method cleared the
        // flag.
        goTreasureRewardsPanel.SetActive(false);
    }

    public void OnTreasureRewardsShowVideoAdsButtonClicked() {
        // Clicks are ignored while the hero is moving.
        if (isMoving) return;

        // Clearing the flag ends the panel coroutine's loop on its next step.
        bDoTreasureRewardsEffect = false;
        goTreasureRewardsPanel.SetActive(false);

	    unityAdsManager.RefreshGameSceneObject();
	    // The second argument is passed through unchanged to the ads manager.
	    unityAdsManager.ShowAdsButtonClicked(ZENRATIAUnityAdsScript.VIDEOADS_CALLSTATUS.DUNGEON_RANDOM_ITEM, 100);
    }

    public void OnTreasureRewardVideoFinished()
    {
        // Gesture input is stopped and isMoving is set, and both stay that way when this method
        // returns.
        SetStopDetectGesture(true);
        
        bTreasureRewardPassed	= true;
        isMoving    = true;

        // rand picks the reward kind (0 life, 1 sword, 2 gold); rand2 is 1 to 3 because the
        // integer Range excludes its upper bound.
        int     rand    = Random.Range(0, 3);
        int     rand2   = Random.Range(1, 4);

        int     currLifeCount = SecuredPlayerPrefs.GetInt("InfiniteLifeCount", 0);
        int     currSwordCount = SecuredPlayerPrefs.GetInt("InfiniteSwordCount", 0);
        int     maxLifeSwordCount = (bHairBandPurchased == true) ? 5 : 3;

        // A full life count moves a life pick to sword, and a full sword count moves a sword pick
        // to life. When both counts are full the line below forces gold, which also covers a life
        // pick pushed onto a full sword count.
        if (currLifeCount == maxLifeSwordCount && rand == 0) rand = 1;
        else if (currSwordCount == maxLifeSwordCount && rand == 1) rand = 0;

        if (currLifeCount == maxLifeSwordCount && currSwordCount == maxLifeSwordCount)	rand = 2;

        print("rand=" + rand + ", rand2=" + rand2);

        if (rand == 0) {
            // Caps the gain at the room left; with max 5, 4 lives and rand2 3, the gain becomes 1.
            if (currLifeCount + rand2 > maxLifeSwordCount) rand2 = maxLifeSwordCount - currLifeCount;

            SecuredPlayerPrefs.SetInt("InfiniteLifeCount", SecuredPlayerPrefs.GetInt("InfiniteLifeCount", 0) + rand2);
            SecuredPlayerPrefs.Save();
            gotTreasureImage.sprite = dungeonSprites.sprLife;
            gotTreasureImage.SetNativeSize();
            gotTreasureImage.transform.localPosition = new Vector3(0f, 100f);
            gotTreasureImage.transform.localScale = new Vector3(3f, 3f, 3f);
            ShowTreasureAnimationPanel(false, string.Format("<size=36>{0} </size>{1}", rand2.ToString(), localString.GetLocalizedStringInDungeonMode("DUNGEON_TREASURE_LIFE")));
        }
        else if (rand == 1) {
            if (currSwordCount + rand2 > maxLifeSwordCount) rand2 = maxLifeSwordCount - currSwordCount;

            SecuredPlayerPrefs.SetInt("InfiniteSwordCount", SecuredPlayerPrefs.GetInt("InfiniteSwordCount", 0) + rand2);
            SecuredPlayerPrefs.Save();
            gotTreasureImage.sprite = dungeonSprites.sprSword;
            gotTreasureImage.SetNativeSize();
            gotTreasureImage.transform.localPosition = new Vector3(0f, 100f);
            gotTreasureImage.transform.localScale = new Vector3(3f, 3f, 3f);
            ShowTreasureAnimationPanel(false, string.Format("<size=36>{0} </size>{1}", rand2.ToString(), localString.GetLocalizedStringInDungeonMode("DUNGEON_TREASURE_SWORD")));
        }
        else if (rand == 2) {
            // The gold reward is 100 times rand2, so 100, 200 or 300.
            util.SetGold(util.GetGold() + 100 * rand2);
            gotTreasureImage.sprite = dungeonSprites.sprGold;
            gotTreasureImage.SetNativeSize();
            gotTreasureImage.transform.localPosition = new Vector3(0f, 100f);
            gotTreasureImage.transform.localScale = new Vector3(3f, 3f, 3f);
            ShowTreasureAnimationPanel(false, string.Format("<size=36>{0} </size>{1}", (rand2 * 100).ToString(), localString.GetLocalizedStringInDungeonMode("DUNGEON_TREASURE_GOLD")));
        }

        bDoFrameAnimation		= true;
        
        // Clears the saved ad status and reward so the same video result is not handled again.
        SecuredPlayerPrefs.SetInt("ShowAdsStatus", (int) ZENRATIAUnityAdsScript.VIDEOADS_CALLSTATUS.Undefined);
        SecuredPlayerPrefs.SetInt("ShowAdsReward", 0);
        SecuredPlayerPrefs.Save();
    }

    /// <summary>
    /// Waits 6 seconds before playing the LastLevel effect, which leaves time for the monster
    /// animation first.
    /// </summary>
    System.Collections.IEnumerator PlayLastLevelEF() {
        // wait for monster animation
        yield return new WaitForSeconds(6.0f);
        efManager.PlayEffect(EF.Effect.LastLevel);
    }
}
