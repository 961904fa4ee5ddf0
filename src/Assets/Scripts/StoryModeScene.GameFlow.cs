/*
 * Drives one story-mode stage inside the scene's MonoBehaviour. It sets localized fonts and text,
 * sizes and centers the game board, and runs the timed frame animation. It also handles the
 * stage-clear buttons and starts, retries or revives a stage. The three start paths all reset
 * moves, draw the map, send a "Started" analytics event and raise the saved play count.
 * StartNewGame reads chapter and level from SecuredPlayerPrefs, ContinueGame reloads the current
 * stage, and ContinueGameWithRevival keeps the map but returns the hero to the start cell.
 * FixedUpdate does nothing until bInitialized is set, and it skips monsters until
 * gameInfo.IsMonsterArrFinished is true.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using UnityEngine.Analytics;

public partial class StoryModeScene : MonoBehaviour
{
    /// <summary>
    /// Does its work in two passes: first fonts and sizes, then the actual strings. Japanese gets
    /// font "Fonts/J" and slightly smaller sizes, and every other language gets "Fonts/KE".
    /// questListPanel[0] is dereferenced directly, so the quest list must hold at least one panel.
    /// </summary>
    private void UpdateLocalizedString()
    {
        Font font = (localString.GetLangCode() == LocalizedString.LANG.JP) ?
                         Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");

        //Stage
        currentStageMovesValue.font = font;
        // The same pattern repeats below: each ternary picks the Japanese size first and the size
        // for the other languages second.
        currentStageMovesValue.fontSize = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 27 : 30;

        //Stage Complete
        questCompleteStarBGImagePanel.transform.FindChild("StageTotalMovesValue").GetComponent<Text>().font = font;
        questCompleteStarBGImagePanel.transform.FindChild("StageTotalMovesValue").GetComponent<Text>().fontSize = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 24 : 30;
        // Only the best-fit ceiling is set on the stage-clear button labels, so long translations
        // can still shrink below 26 or 36.
        questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").FindChild("StageClearGoMainButton")
           .FindChild("MessageText").GetComponent<Text>().resizeTextMaxSize = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 26 : 36;

        questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").FindChild("StageClearRetryButton")
            .FindChild("MessageText").GetComponent<Text>().resizeTextMaxSize = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 26 : 36;
        questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").FindChild("StageClearGoNextStageButton")
            .FindChild("MessageText").GetComponent<Text>().resizeTextMaxSize = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 26 : 36;

        questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").FindChild("StageClearGoMainButton")
            .FindChild("MessageText").GetComponent<Text>().font = font;
        questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").FindChild("StageClearRetryButton")
            .FindChild("MessageText").GetComponent<Text>().font = font;
        questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").FindChild("StageClearGoNextStageButton")
            .FindChild("MessageText").GetComponent<Text>().font = font;

        //Quest List
        questListPanel[0].transform.parent.FindChild("ModeText").GetComponent<Text>().font = font;
        // Only fonts are set here; the matching quest labels are filled in the second pass.
        for (int i = 0; i < questListPanel.Length; i++)
        {
            questListPanel[i].transform.FindChild("QuestPanelText").GetComponent<Text>().font = font;
        }

        //Bonus Stage
        goHairBandPRPanel.transform.FindChild("PRButton").FindChild("PRText").GetComponent<Text>().font = font;

        goBonusStageRewardPopUpPanel.transform.FindChild("PopUpMessage").GetComponent<Text>().font = font;
        goBonusStageRewardPopUpPanel.transform.FindChild("OKButton").FindChild("Text").GetComponent<Text>().font = font;


        //------------------- Actual Text ------------------------

        //Stage Complete
        questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").FindChild("StageClearGoMainButton")
            .FindChild("MessageText").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_STAGECLEAR_QUIT");
        questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").FindChild("StageClearRetryButton")
            .FindChild("MessageText").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_STAGECLEAR_RETRY");
        questCompleteBGPanel.transform.FindChild("StageClearStarPanel").FindChild("ButtonsPanel").FindChild("StageClearGoNextStageButton")
            .FindChild("MessageText").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_STAGECLEAR_NEXT");

        //Quest List
        questListPanel[0].transform.parent.FindChild("ModeText").GetComponent<Text>().fontSize = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 24 : 30;
        // Sets only the plain title here; UpdateQuestInfoPanel later appends the stage or bonus
        // number to the same Text.
        questListPanel[0].transform.parent.FindChild("ModeText").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_TITLE");
        for (int i = 0; i < questListPanel.Length; i++)
        {
            // Numbers the panels from 1, so the first panel reads the localized prefix followed by
            // "1".
            questListPanel[i].transform.FindChild("QuestPanelText").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_QUEST_NUMBER") + (i + 1).ToString();
        }

        //Bonus Stage
        goHairBandPRPanel.transform.FindChild("PRButton").FindChild("PRText").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_HAIRBAND_PR");
        goHairBandPRPanel.transform.FindChild("PRButton").FindChild("PRText").GetComponent<Text>().fontSize = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 24 : 30;
        // The popup's message text is not set here, only its font and the OK button's label.
        goBonusStageRewardPopUpPanel.transform.FindChild("OKButton").FindChild("Text").GetComponent<Text>().text = localString.GetLocalizedStringInCommon("COMMON_OK");

        //Tutorial
        imgSwipe.transform.FindChild("TutorialText").GetComponent<Text>().font = font;
        txtTutorialHelp.font = font;
    }
    /// <summary>
    /// Builds the header from the chapter and level. Chapter 0 is treated as a bonus stage and
    /// shows the bonus label plus the level. Any other chapter shows a running stage number that
    /// assumes ten levels per chapter: chapter 2, level 3 gives (2-1)*10+3 = 13.
    /// </summary>
    private void UpdateQuestInfoPanel()
    {
        if (gameInfo.chapter == 0)
            questListPanel[0].transform.parent.FindChild("ModeText").GetComponent<Text>().text =
                localString.GetLocalizedStringInStoryMode("STORY_TITLE") + " - " +
                localString.GetLocalizedStringInStoryMode("STORY_BONUS") + gameInfo.level.ToString();
        else
            questListPanel[0].transform.parent.FindChild("ModeText").GetComponent<Text>().text =
                localString.GetLocalizedStringInStoryMode("STORY_TITLE") + " - " + ((gameInfo.chapter - 1) * 10 + gameInfo.level).ToString();

        for (int i = 0; i < questListPanel.Length; i++)
        {
            questListPanel[i].transform.FindChild("QuestPanelText").GetComponent<Text>().text = localString.GetLocalizedStringInStoryMode("STORY_QUEST_NUMBER") + (i + 1).ToString();
        }

        // Runs after the text is assigned so the coroutine's size change applies to the new
        // strings.
        StartCoroutine(UpdateQuestInfoPanelCR());
    }

    /// <summary>
    /// Drops both font sizes by one point, waits one physics step, then restores the values
    /// UpdateLocalizedString uses (24/30 and 27/30). Changing fontSize marks the Text components
    /// dirty, so the new strings are laid out again.
    /// </summary>
    private IEnumerator UpdateQuestInfoPanelCR()
    {
        questListPanel[0].transform.parent.FindChild("ModeText").GetComponent<Text>().fontSize = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 23 : 29;
        currentStageMovesValue.fontSize = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 26 : 29;

        // The restore must come after a yield; setting both sizes in the same step would leave no
        // visible change to trigger the rebuild.
        yield return new WaitForFixedUpdate();

        questListPanel[0].transform.parent.FindChild("ModeText").GetComponent<Text>().fontSize = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 24 : 30;
        currentStageMovesValue.fontSize = (localString.GetLangCode() == LocalizedString.LANG.JP) ? 27 : 30;
    }

    /// <summary>
    /// Re-positions the board after the hair band state is known. The vertical base is 200 when
    /// bHairBandPurchased is true and 255 otherwise, plus 110*(scale-1). It is compared against the
    /// 255-based value to recover the 27*scale offset that was applied earlier.
    /// </summary>
    private void ReArrangeForHairBandUser()
    {
        GameObject.Find("UpperMenuPanel").transform.localPosition = new Vector3(0f, 0f, 0f);

        float GameSpriteScale = GameObject.Find("GameSprites").transform.localScale.x;

        // Example at scale 1.5: the reference is Round(255+55) = 310. If the current y also rounds
        // to 310, no offset was applied, and the new y is base+55.
        bool bSameYPosition = (Mathf.Round(255 + 110f * (GameSpriteScale - 1f)) ==
            Mathf.Round(GameObject.Find("GameSprites").transform.localPosition.y));
        // If the reference is above the current y, the offset was applied downward. The new y then
        // keeps it with a minus sign: base+55-40.5 at scale 1.5.
        bool bYLargerThanPosition = (Mathf.Round(255 + 110f * (GameSpriteScale - 1f)) >
            Mathf.Round(GameObject.Find("GameSprites").transform.localPosition.y));

        GameObject.Find("GameSprites").transform.localPosition =
            new Vector3(GameObject.Find("GameSprites").transform.localPosition.x, ((bHairBandPurchased) ? 200f : 255f) + 110f * (GameSpriteScale - 1f) + 27f * GameSpriteScale * ((bSameYPosition) ? 0 : 1)
            * ((bYLargerThanPosition) ? -1f : 1f));
        // The lower panel is placed at a fixed spot whatever the board scale.
        GameObject.Find("LowerInfoPanel").transform.localPosition = new Vector3(0, -485f, 0);

        // The banner placeholder is fully transparent for purchasers and otherwise drawn at alpha
        // 100/255; it is skipped if the object is absent.
        if (GameObject.Find("BannerAdsPanelTest") != null)
            GameObject.Find("BannerAdsPanelTest").GetComponent<Image>().color = (bHairBandPurchased) ? new Color(1f, 1f, 1f, 0f) : new Color(1f, 1f, 1f, 1f / 255f * 100f);
    }

    /// <summary>
    /// Polls about once per frame until the background manager reports itself initialized, then
    /// starts the requested track. Callers launch it with StartCoroutine so the wait does not block
    /// them.
    /// </summary>
    IEnumerator PlayBGM(BG.BGM bgm = BG.BGM.Default)
    {
        while (bgManager.bInitialized == false)
        {
            yield return new WaitForSeconds(0);
        }

        bgManager.PlayBGM(bgm);
    }
    /// <summary>
    /// Blanks every map tile and object cell, plus each monster image up to the stage's monster
    /// counts. It then zooms the board so the used area fills the frame. Each axis scale is the
    /// full size divided by the size left after cutting the narrower blank margin from both sides.
    /// </summary>
    private void InitGameMapDisplay()
    {
        for (int y = 0; y < MAX_Y; y++)
        {
            for (int x = 0; x < MAX_X; x++)
            {
                mapTileImages[y, x].sprite = objSprites.sprAlpha;
                objImages[y, x].sprite = objSprites.sprAlpha;
            }
        }

        for (int i = 0; i < gameInfo.monsterACount; i++)
        {
            monsterAImages[i].sprite = objSprites.sprAlpha;
        }

        for (int i = 0; i < gameInfo.monsterBCount; i++)
        {
            monsterBImages[i].sprite = objSprites.sprAlpha;
        }

        for (int i = 0; i < gameInfo.monsterCCount; i++)
        {
            monsterCImages[i].sprite = objSprites.sprAlpha;
        }

        //CalcGameSize

        float widthScale = 1;
        float heightScale = 1;

        // A margin is the count of unused cells before the first or after the last used index. The
        // right margin is MAX_X-1-mapRightIdx.
        bool isBlankWidthSame = (gameInfo.mapLeftIdx == gameInfo.MAX_X - 1 - gameInfo.mapRightIdx);
        bool isBlankHeightSame = (gameInfo.mapTopIdx == gameInfo.MAX_Y - 1 - gameInfo.mapBottomIdx);

        bool isXSmallToNormalSide = (gameInfo.mapLeftIdx < gameInfo.MAX_X - 1 - gameInfo.mapRightIdx);
        bool isYSmallToNormalSide = (gameInfo.mapTopIdx < gameInfo.MAX_Y - 1 - gameInfo.mapBottomIdx);

        // Example with MAX_X 16, mapLeftIdx 2 and mapRightIdx 12: the margins are 2 and 3, so the
        // scale is 16/(16-2*2) = 1.333.
        widthScale = gameInfo.MAX_X / (gameInfo.MAX_X
            - ((isXSmallToNormalSide) ? gameInfo.mapLeftIdx : gameInfo.MAX_X - 1 - gameInfo.mapRightIdx) * 2f);
        heightScale = gameInfo.MAX_Y / (gameInfo.MAX_Y
            - ((isYSmallToNormalSide) ? gameInfo.mapTopIdx : gameInfo.MAX_Y - 1 - gameInfo.mapBottomIdx) * 2f);

        // Takes the smaller of the two axis scales so the used area fits both ways, then caps it
        // at 1.8.
        bool xIsBigger = (widthScale < heightScale);
        float targetScale = (xIsBigger) ? widthScale : heightScale;

        if (targetScale > 1.8f)
            targetScale = 1.8f;

        GameObject.Find("GameSprites").transform.localScale = new Vector3(targetScale, targetScale, 1);
        // 110*(scale-1) keeps the scaled board anchored. When the two margins differ, a 27*scale
        // shift moves it toward the side with more blank cells. At scale 1.333 with the left
        // margin smaller, x = 108+36.7+36 = 180.7.
        GameObject.Find("GameSprites").transform.localPosition =
            new Vector3(108f + 110f * (targetScale - 1f) + 27f * targetScale * ((isBlankWidthSame) ? 0 : 1)
            * ((isXSmallToNormalSide) ? 1f : -1f),
            ((bHairBandPurchased) ? 200f : 255f) + 110f * (targetScale - 1f) + 27f * targetScale * ((isBlankHeightSame) ? 0 : 1)
            * ((isYSmallToNormalSide) ? -1f : 1f));

        // Chapter 1 levels 1 and 2, the levels where ContinueGame starts the tutorial animation,
        // sit 100 units higher.
        if (gameInfo.chapter == 1 && gameInfo.level < 3)
            GameObject.Find("GameSprites").transform.localPosition += new Vector3(0f, 100f, 0f);
    }

    /// <summary>
    /// Runs every physics step. It rewrites the moves counter, and every 0.2 seconds of accumulated
    /// time it advances all sprite animations by one frame. Inside FixedUpdate, Time.deltaTime
    /// returns the fixed timestep.
    /// </summary>
    private void FixedUpdate()
    {
        if (!bInitialized)
            return;

        if (gameInfo != null)
        {
            if (gameInfo.chapter > 0)
            {
                // English puts the number before the label, while Korean and Japanese put the
                // label first. Any other language leaves the text as it was. Bonus stages (chapter
                // 0) show no counter.
                if (langCode == LocalizedString.LANG.EN)
                    currentStageMovesValue.text = (GetStageMoves() + GetCurrentQuestMoves()).ToString() + " " + localString.GetLocalizedStringInStoryMode("STORY_CURRENT_MOVES");
                else if (langCode == LocalizedString.LANG.KO || langCode == LocalizedString.LANG.JP)
                    currentStageMovesValue.text = localString.GetLocalizedStringInStoryMode("STORY_CURRENT_MOVES") + " " + (GetStageMoves() + GetCurrentQuestMoves()).ToString();
            }
            else
                currentStageMovesValue.text = string.Empty;
        }

        if (bDoFrameAnimation)
        {
            timePassedForCharAnimation += Time.deltaTime;
            // The rest timer only runs while gestures are being detected. After more than 5
            // seconds the hero switches to the rest frames.
            if (!stopDetectGesture) timePassedForCharRestAnimation += Time.deltaTime;

            if (timePassedForCharAnimation >= 0.2f)
            {
                timePassedForCharAnimation = 0f;

                // Each index wraps to 0 after its last frame.
                savePointAnimationIdx = (savePointAnimationIdx == MAX_SAVEPOINT_SPRITE - 1) ? 0 : savePointAnimationIdx + 1;
                charAnimationIdx = (charAnimationIdx == MAX_CHAR_SPRITE - 1) ? 0 : charAnimationIdx + 1;
                monsterAnimationIdx = (monsterAnimationIdx == MAX_MONSTER_SPRITE - 1) ? 0 : monsterAnimationIdx + 1;
                // Monster C wraps one frame earlier, so it cycles through MAX_MONSTER_SPRITE-1
                // frames instead of all of them.
                monsterCAnimationIdx = (monsterCAnimationIdx == MAX_MONSTER_SPRITE - 2) ? 0 : monsterCAnimationIdx + 1;

                questItemAnimationIdx = (questItemAnimationIdx == MAX_QUESTITEM_SPRITE - 1) ? 0 : questItemAnimationIdx + 1;

                savePointImage.sprite = objSprites.sprSavePoint[savePointAnimationIdx];
                if (timePassedForCharRestAnimation > 5f)
                {
                    characterImage.sprite = (bHairBandPurchased) ? objSprites.sprHeroRestHB[charAnimationIdx] : objSprites.sprHeroRest[charAnimationIdx];
                }
                else
                {
                    // While the hero moves over empty space its image is hidden; otherwise the
                    // front or back set is chosen by bCharMoveUp.
                    if (!isMovingOnEmpty)
                    {
                        if (!bCharMoveUp)
                            characterImage.sprite = (bHairBandPurchased) ? objSprites.sprHeroHB[charAnimationIdx] : objSprites.sprHero[charAnimationIdx];
                        else
                            characterImage.sprite = (bHairBandPurchased) ? objSprites.sprHeroBackHB[charAnimationIdx] : objSprites.sprHeroBack[charAnimationIdx];
                    }
                    else
                        characterImage.sprite = objSprites.sprAlpha;
                }

                // Monster lists are only read once the stage setup has marked them ready; the
                // start paths clear this flag first.
                if (gameInfo.IsMonsterArrFinished)
                {
                    for (int i = 0; i < gameInfo.monsterAArrY.Count; i++)
                    {
                        // A monster that is not alive is blanked only when its grid position is
                        // non-negative; negative coordinates leave the image untouched.
                        if (gameInfo.monsterAStatus[i] == StoryModeGameInfo.MONSTERSTATUS.Alive)
                            monsterAImages[i].sprite = objSprites.sprMonsterA[monsterAnimationIdx];
                        else
                            if (gameInfo.monsterAArrY[i] >= 0 && gameInfo.monsterAArrX[i] >= 0)
                            monsterAImages[i].sprite = objSprites.sprAlpha;
                    }
                    for (int i = 0; i < gameInfo.monsterBArrY.Count; i++)
                    {
                        if (gameInfo.monsterBStatus[i] == StoryModeGameInfo.MONSTERSTATUS.Alive)
                            monsterBImages[i].sprite = objSprites.sprMonsterB[monsterAnimationIdx];
                        else
                            if (gameInfo.monsterBArrY[i] >= 0 && gameInfo.monsterBArrX[i] >= 0)
                            monsterBImages[i].sprite = objSprites.sprAlpha;
                    }

                    for (int i = 0; i < gameInfo.monsterCArrY.Count; i++)
                    {
                        // Monster C is still drawn in the WillBeDead state, and it is hidden while
                        // its own moving-on-empty flag is set. Once it is gone, both its normal
                        // and infinite images are blanked.
                        if (gameInfo.monsterCStatus[i] == StoryModeGameInfo.MONSTERSTATUS.Alive || gameInfo.monsterCStatus[i] == StoryModeGameInfo.MONSTERSTATUS.WillBeDead)
                            if (isMonsterCMovingOnEmpty[i])
                                monsterCImages[i].sprite = objSprites.sprAlpha;
                            else
                                monsterCImages[i].sprite = objSprites.sprMonsterC[monsterCAnimationIdx];
                        else
                            if (gameInfo.monsterCArrY[i] >= 0 && gameInfo.monsterCArrX[i] >= 0)
                        {
                            monsterCImages[i].sprite = objSprites.sprAlpha;
                            monsterCInfiniteImage[i].sprite = objSprites.sprAlpha;
                        }
                    }
                }

                for (int i = 0; i < gameInfo.questItemArrY.Count; i++)
                {
                    // Collected items are skipped so their cell keeps whatever sprite was last
                    // assigned.
                    if (gameInfo.questItemCollectedStatus[i] == StoryModeGameInfo.QUESTITEMSTATUS.COLLECTED) continue;
                    // Uncollected items animate in place on the object layer at their grid cell.
                    objImages[gameInfo.questItemArrY[i], gameInfo.questItemArrX[i]].sprite = sprQuestItem[questItemAnimationIdx];
                }
            }
        }
    }

    /// <summary>
    /// Plays the close effect, pushes the tutorial panel off-screen and disables it, and hides the
    /// clear panel. It saves "STORY" under StartMainSceneWith before moving on.
    /// </summary>
    public void OnStageClearGoMainButtonClicked()
    {
        efManager.PlayEffect(EF.Effect.Close);

        bDoTutorialAnimation = false;
        cgTutorialPanel.transform.localPosition = new Vector3(0, 1280f, 0);
        cgTutorialPanel.gameObject.SetActive(false);

        bDoQuestClearAnimation = false;

        questCompleteBGPanel.gameObject.SetActive(false);

        SecuredPlayerPrefs.SetString("StartMainSceneWith", "STORY");
        SecuredPlayerPrefs.Save();

        // For non-purchasers the interstitial flag is decided by the play-count check. Purchasers
        // have it set directly with false.
        if (!bHairBandPurchased)
        {
            CheckPlayCountConditionAndDetermineSetToShowInterstitial(false);
        }
        else
            SetShowInterstitial(false);


        // The actual navigation is handed off as an action, run either after the interstitial or
        // immediately.
        ShowInterstitialWhenConditionSatisfiedAndDoActionAfterShowingOrNow(ActionAfterShowingInterstitial.StageClearGoToMain);
    }

    /// <summary>
    /// Resets the clear banner and popup to their off-screen start positions and hides the
    /// tutorial. It restores the standing hero frame before the retry action runs.
    /// </summary>
    public void OnStageClearRetryButtonClicked()
    {
        efManager.PlayEffect(EF.Effect.Select);

        bDoQuestClearAnimation = false;

        questClearImage.transform.localPosition = new Vector3(-880, 15);
        questClearPopUpImage.transform.localPosition = new Vector3(1280f, 152, 0);
        HideQuestClearBGPanel();

        bDoTutorialAnimation = false;
        cgTutorialPanel.transform.localPosition = new Vector3(0, 1280f, 0);
        cgTutorialPanel.gameObject.SetActive(false);

        // Cleared so FixedUpdate draws the hero again instead of the transparent sprite.
        isMovingOnEmpty = false;


        characterImage.sprite = (bHairBandPurchased) ? objSprites.sprHeroHB[charAnimationIdx] : objSprites.sprHero[charAnimationIdx];

        if (!bHairBandPurchased)
        {
            CheckPlayCountConditionAndDetermineSetToShowInterstitial(false);
        }
        else
            SetShowInterstitial(false);
        ShowInterstitialWhenConditionSatisfiedAndDoActionAfterShowingOrNow(ActionAfterShowingInterstitial.StageClearRetry);
    }

    public void OnStageClearGoNextStageButtonClicked()
    {
        efManager.PlayEffect(EF.Effect.Select);
        // Chapter 1 level 5, when the DoNotShowReviewPopUp preference is still 0, bypasses the
        // play-count check and passes false.
        if (!bHairBandPurchased)
        {
            if (gameInfo.chapter == 1 && gameInfo.level == 5 && SecuredPlayerPrefs.GetInt("DoNotShowReviewPopUp", 0) == 0)
                SetShowInterstitial(false);
            else
                CheckPlayCountConditionAndDetermineSetToShowInterstitial(false);
        }
        else
            SetShowInterstitial(false);
        ShowInterstitialWhenConditionSatisfiedAndDoActionAfterShowingOrNow(ActionAfterShowingInterstitial.StageClearGoNextStage);
    }

    private void StartNewGame()
    {
        // Wraps the setup in a coroutine. It has only one yield, at the very end, so all setup
        // runs during the StartCoroutine call.
        StartCoroutine(StartNewGameWithGameObjectsInitialized());
    }

    private IEnumerator StartNewGameWithGameObjectsInitialized()
    {
        SetStageMoves(0);
        SetCurrentQuestMoves(0);

        // Stops FixedUpdate drawing monsters from the previous stage until the new lists are
        // ready.
        gameInfo.IsMonsterArrFinished = false;

        // The sword starts available only for purchasers, and its icon is switched to match.
        swordAvaiable = (bHairBandPurchased) ? true : false;
        goScrollSwordBox.transform.FindChild("SwordImage").GetComponent<Image>().sprite = (swordAvaiable) ? objSprites.sprSword : objSprites.sprSword00;

        // Defaults to chapter 1, level 1 when nothing is stored.
        gameInfo.SetMapInfo(SecuredPlayerPrefs.GetInt("Chapter", 1), SecuredPlayerPrefs.GetInt("Level", 1));

        StartCoroutine(PlayBGM(BG.BGM.Default));

        DrawGameMap(false);

        dict.Clear();
        // Zero-based stage index. Chapter 2, level 3 gives 12, so the event is "Stage13Started",
        // with "Easy" appended on easy difficulty. Bonus stages log "StageBonus" with the level in
        // two digits.
        int stageIdx = (gameInfo.chapter - 1) * 10 + gameInfo.level - 1;

        dict["gold"] = util.GetGold();
        if (gameInfo.chapter > 0)
            Analytics.CustomEvent("Stage" + (stageIdx + 1).ToString("D2") + "Started" + ((isDifficultyEasy) ? "Easy" : string.Empty), dict);
        else
            Analytics.CustomEvent("StageBonus" + gameInfo.level.ToString("D2") + "Started" + ((isDifficultyEasy) ? "Easy" : string.Empty), dict);

        IncreasePlayCount();

        dict.Clear();
        dict["game_started_by"] = "new_game";
        Analytics.CustomEvent("StoryModePlayed", dict);

        yield return null;
    }

    /// <summary>
    /// Adds one to the saved story play count, holds it at 100000000, saves it, and logs a
    /// "GamePlayed" event. Every start path calls this.
    /// </summary>
    private void IncreasePlayCount()
    {
        int currentPlayCount = GetPlayCount();

        currentPlayCount = (currentPlayCount >= 100000000) ? 100000000 : currentPlayCount + 1;
        SecuredPlayerPrefs.SetInt("StoryModePlayCount", currentPlayCount);
        SecuredPlayerPrefs.Save();

        dict.Clear();
        dict["game_mode"] = "story";
        Analytics.CustomEvent("GamePlayed", dict);
    }

    /// <summary>
    /// Lowers the saved count by one and saves it; no analytics event is sent.
    /// </summary>
    private void DecreasePlayCount()
    {
        int currentPlayCount = GetPlayCount();

        currentPlayCount--;
        SecuredPlayerPrefs.SetInt("StoryModePlayCount", currentPlayCount);
        SecuredPlayerPrefs.Save();
    }

    private int GetPlayCount()
    {
        return SecuredPlayerPrefs.GetInt("StoryModePlayCount", 0);
    }

    /// <summary>
    /// Revives in the current stage without reloading the map. Only the current quest's moves are
    /// reset, so the stage move total carries over. The hero returns to startPos, and the current
    /// phase's item count and quest icons are reset.
    /// </summary>
    private void ContinueGameWithRevival()
    {
        SetCurrentQuestMoves(0);
        bJustRevivedBefore = true;

        DrawGameMap(true);

        dict.Clear();
        int stageIdx = (gameInfo.chapter - 1) * 10 + gameInfo.level - 1;

        dict["gold"] = util.GetGold();
        if (gameInfo.chapter > 0)
            Analytics.CustomEvent("Stage" + (stageIdx + 1).ToString("D2") + "Started" + ((isDifficultyEasy) ? "Easy" : string.Empty), dict);
        else
            Analytics.CustomEvent("StageBonus" + gameInfo.level.ToString("D2") + "Started" + ((isDifficultyEasy) ? "Easy" : string.Empty), dict);

        gameInfo.charPos.Y = gameInfo.startPos.Y;
        gameInfo.charPos.X = gameInfo.startPos.X;

        characterImage.transform.localPosition
            = GetPositionByGameMapIndex(gameInfo.charPos.Y, gameInfo.charPos.X);


        // Phase keys are "P" plus the phase number. For phase 2 the key "P2" is zeroed and every
        // item icon of panel 1 is dimmed.
        gameInfo.itemGetCount["P" + gameInfo.phase] = 0;
        for (int i = 1; i <= (int)gameInfo.phaseCount["P" + gameInfo.phase]; i++)
            questListPanel[gameInfo.phase - 1].transform.FindChild("QuestPanelItem" + i).GetComponent<Image>().color = new Color(0.7f, 0.8f, 0.9f, 0.5f);

        swordAvaiable = (bHairBandPurchased) ? true : false;
        goScrollSwordBox.transform.FindChild("SwordImage").GetComponent<Image>().sprite = (swordAvaiable) ? objSprites.sprSword : objSprites.sprSword00;

        // Stops every coroutine on this behaviour, including any BGM wait or tutorial. For that
        // reason the invulnerability and tutorial coroutines are started after this call and not
        // before.
        StopAllCoroutines();
        isTutorialHelpTextShowing = false;

        nextMove = DIRECTION.Undefined;
        lastMove = DIRECTION.Undefined;

        bDoFrameAnimation = true;
        isMoving = false;
        SetStopDetectGesture(false);

        StartCoroutine(UnbeatableAnimationCR());

        bDoTutorialAnimation = false;
        if (gameInfo.chapter == 1)
        {
            // Here the level 5 tutorial is replayed only when reviving in phase 1, unlike
            // ContinueGame, which replays it on every level 5 retry.
            if (gameInfo.level < 3 || (gameInfo.level == 5 && gameInfo.phase == 1))
            {
                StartCoroutine(TutorialAnimationCR());
            }
        }

        IncreasePlayCount();

        dict.Clear();
        dict["game_started_by"] = "resurrected";
        Analytics.CustomEvent("StoryModePlayed", dict);

        // Non-purchasers see the hair band promotion on every revival.
        if (!bHairBandPurchased)
            DoHairbandPRAnimaion();
    }

    /// <summary>
    /// Retries the current stage from scratch. It resets both move counters and reloads map data
    /// for the same chapter and level. It logs the start with "retry" as the reason and, unlike
    /// revival, starts no invulnerability animation.
    /// </summary>
    private void ContinueGame()
    {

        SetStageMoves(0);
        SetCurrentQuestMoves(0);

        swordAvaiable = (bHairBandPurchased) ? true : false;
        goScrollSwordBox.transform.FindChild("SwordImage").GetComponent<Image>().sprite = (swordAvaiable) ? objSprites.sprSword : objSprites.sprSword00;

        // Set before SetMapInfo so FixedUpdate skips monsters while the map is rebuilt.
        gameInfo.IsMonsterArrFinished = false;

        gameInfo.SetMapInfo(gameInfo.chapter, gameInfo.level);

        DrawGameMap(false);

        dict.Clear();
        int stageIdx = (gameInfo.chapter - 1) * 10 + gameInfo.level - 1;

        dict["gold"] = util.GetGold();
        if (gameInfo.chapter > 0)
            Analytics.CustomEvent("Stage" + (stageIdx + 1).ToString("D2") + "Started" + ((isDifficultyEasy) ? "Easy" : string.Empty), dict);
        else
            Analytics.CustomEvent("StageBonus" + gameInfo.level.ToString("D2") + "Started" + ((isDifficultyEasy) ? "Easy" : string.Empty), dict);

        StopAllCoroutines();
        isTutorialHelpTextShowing = false;

        nextMove = DIRECTION.Undefined;
        lastMove = DIRECTION.Undefined;

        bDoFrameAnimation = true;
        isMoving = false;
        SetStopDetectGesture(false);

        bDoTutorialAnimation = false;
        if (gameInfo.chapter == 1)
        {
            if (gameInfo.level < 3 || gameInfo.level == 5)
            {
                StartCoroutine(TutorialAnimationCR());
            }
        }

        IncreasePlayCount();

        dict.Clear();
        dict["game_started_by"] = "retry";
        Analytics.CustomEvent("StoryModePlayed", dict);

        if (!bHairBandPurchased)
            DoHairbandPRAnimaion();
    }

    /// <summary>
    /// Maps a grid cell to the board's local position. Cells are 54 units apart, cell (0,0) sits at
    /// (-405.5, 307.5), and y grows downward. For example, (y 2, x 3) gives (-243.5, 199.5).
    /// </summary>
    Vector3 GetPositionByGameMapIndex(int y, int x)
    {
        return new Vector3(-405 + 54 * x - 0.5f, 308 - 54 * y - 0.5f, 0);
    }

    /// <summary>
    /// Bonus chapter 0 is read as chapter 1, so a bonus stage borrows the ground style of chapter 1
    /// at the same level. The index follows the ten-levels-per-chapter rule: chapter 3, level 4
    /// reads entry 23. The same entry selects either the stone sprite or the ground-off sprite.
    /// </summary>
    Sprite GetBlockAndStoneSprite(int ch, int lv, bool isStone = false)
    {
        if (ch == 0) ch = 1;

        Sprite spr;

        int stageGroundBlockIdx = (ch - 1) * 10 + lv - 1;

        if (isStone)
        {
            spr = objSprites.sprStone[gameInfo.stageGroundBlockInfo[stageGroundBlockIdx]];
        }
        else
        {
            spr = objSprites.sprGroundOff[gameInfo.stageGroundBlockInfo[stageGroundBlockIdx]];
        }

        return spr;
    }
}
