/*
 * Draws the dungeon for the current room and runs the help, revival, shop and monster-kill flows
 * of the infinite mode scene. DrawGameMap resets per-room state and stops all coroutines. It then
 * paints every tile with DrawSpriteAtPosition in one full pass and draws monsters with
 * DrawMonsters in a second pass, because the monsters' lower masks read the tile sprites the first
 * pass wrote. The revival paths log an analytics event, then either start a new game or store life
 * and sword counts in SecuredPlayerPrefs before calling ContinueGame. Shop callbacks refresh
 * on-screen counters and re-enable gestures, while kills and hits mark the monster on the hero's
 * cell dead before their animations run.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public partial class InfiniteModeScene : MonoBehaviour {
  /// <summary>
  /// When bReColoring is false, the current sprGroundOff and sprStone are kept, so the map keeps
  /// the palette it already had.
  /// </summary>
  private void DrawGameMap(bool bReColoring = true) {
    timePassedForCharRestAnimation = 0f;
    ShowLowerInfoPanel();
    ShowUpperMenuPanel();
    // The previous room is marked before roomNameBefore is overwritten; swapping these two lines
    // would mark the current room instead.
    menu.SetMapMarkNotNow(gameInfo.roomNameBefore);
    gameInfo.roomNameBefore = gameInfo.roomName;
    nextMove = DIRECTION.Undefined;
    lastMove = DIRECTION.Undefined;
    bDoTreasureRewardsEffect = false;
    goTreasureRewardsPanel.SetActive(false);
    // This also kills any help button animation. BGM, the trophy effect and the help animation are
    // started after this call so they keep running.
    base.StopAllCoroutines();
    bDoHeroHitByMonsterAnimation = false;
    base.StartCoroutine(PlayBGM(BG.BGM.Default));
    if (gameInfo.trophyStr.Length > 0) {
      base.StartCoroutine(PlayLastLevelEF());
    }
    menu.SetMapMarkOpened(gameInfo.roomName);
    bDoFrameAnimation = false;
    for (int monsterIdx = 0; monsterIdx < gameInfo.monsterBCount; monsterIdx++) {
      isMonsterBMoving[monsterIdx] = false;
    }
    for (int monsterIdx = 0; monsterIdx < gameInfo.monsterCCount; monsterIdx++) {
      monsterCInfiniteLoopCount[monsterIdx] = 0;
      isMonsterCMoving[monsterIdx] = false;
      isMonsterCMovingOnEmpty[monsterIdx] = false;
    }
    infiniteLoopCount = 0;
    // All room, goblin and trophy marks are parked off-screen and cleared. DrawSpriteAtPosition
    // brings a mark back only when it draws a matching exit, goblin or treasure cell.
    roomMarkABGImage.transform.localPosition = new Vector3(-800f, -800f);
    roomMarkAImage.transform.localPosition = new Vector3(-800f, -800f);
    roomMarkBBGImage.transform.localPosition = new Vector3(-800f, -800f);
    roomMarkBImage.transform.localPosition = new Vector3(-800f, -800f);
    goblinMarkBGImage.transform.localPosition = new Vector3(-800f, -800f);
    trophyMarkText.text = string.Empty;
    roomMarkAText.text = string.Empty;
    roomMarkBText.text = string.Empty;
    InitGameMapDisplay();
    if (bReColoring) {
      // Random.Range with ints excludes its upper bound, so this yields 1..14. Values 11..14 fold
      // to 1, so index 1 has a 5/14 chance and 2..10 each 1/14. Index 0 is never picked here.
      int colorIdx = Random.Range(1, 15);
      if (colorIdx >= 11) {
        colorIdx = 1;
      }
      sprGroundOff = objSprites.sprGroundOff[colorIdx];
      sprStone = objSprites.sprStone[colorIdx];
    }
    // This tile pass must finish before the monster pass below, because lower-mask checks compare
    // objImages of the row beneath with sprStone.
    for (int row = gameInfo.mapTopIdx; row <= gameInfo.mapBottomIdx; row++) {
      for (int col = gameInfo.mapLeftIdx; col <= gameInfo.mapRightIdx; col++) {
        string cell = gameInfo.mapInfo[row, col];
        DrawSpriteAtPosition(cell, row, col, true);
      }
    }
    for (int row = gameInfo.mapTopIdx; row <= gameInfo.mapBottomIdx; row++) {
      for (int col = gameInfo.mapLeftIdx; col <= gameInfo.mapRightIdx; col++) {
        string cell = gameInfo.mapInfo[row, col];
        DrawMonsters(cell, row, col, true);
      }
    }
    // The save point and the hero are both placed on startPos, and the hero is reset to its first
    // sprite.
    savePointImage.transform.localPosition = GetPositionByGameMapIndex(gameInfo.startPos.Y, gameInfo.startPos.X);
    characterImage.transform.localPosition = GetPositionByGameMapIndex(gameInfo.startPos.Y, gameInfo.startPos.X);
    characterImage.GetComponent<FadeIn>().RunFadeInScript();
    characterImage.sprite = objSprites.sprHero[0];
    characterLowerMaskBGImage.sprite = sprGroundOff;
    // If the tile under the hero shows stone, a white mask plus the stone sprite covers the hero's
    // lower part; otherwise both are transparent. The mapBottomIdx check keeps the +1 row inside
    // the map.
    if (gameInfo.charPos.Y < gameInfo.mapBottomIdx && objImages[gameInfo.charPos.Y + 1, gameInfo.charPos.X].sprite == sprStone) {
      characterLowerMaskImageParent.sprite = objSprites.sprWhiteMask;
      characterLowerMaskImage.sprite = sprStone;
    } else {
      characterLowerMaskImageParent.sprite = objSprites.sprAlpha;
      characterLowerMaskImage.sprite = objSprites.sprAlpha;
    }
    characterLowerMaskImageParent.transform.localPosition = GetPositionByGameMapIndex(gameInfo.charPos.Y + 1, gameInfo.charPos.X);
    // The hero's mask is raised 23 units onto its feet; monsters use 26.
    characterLowerMaskImageParent.transform.localPosition += new Vector3(0f, 23f, 0f);
    characterLowerMaskImage.GetComponent<FadeIn>().RunFadeInScript();
    UpdateQuestInfoPanel();
    // The map mark name is parsed as an int to index sprMapMark, so a non-numeric name throws
    // FormatException.
    questListPanel[0].transform.FindChild("MapMarkImage").GetComponent<Image>().sprite = menu.sprMapMark[int.Parse(util.GetMapMarkPNGName(gameInfo.roomName))];
    DrawLifeSwordGold();
    // Frame animation is re-enabled only after the whole map, monsters and panels are redrawn.
    bDoFrameAnimation = true;
    // Gestures resume only if the menu panel isn't open, so input stays blocked behind it.
    if (!menu.IsMenuPanelShowing()) {
      SetStopDetectGesture(false);
    }
    // The help button appears only in room "A1". The null check covers draws where its animation
    // was never started.
    if (gameInfo.roomName.Equals("A1")) {
      goHelpButton.SetActive(true);
      IEHelpButtonAnimation = DoHelpButtonAnimationCR();
      base.StartCoroutine(IEHelpButtonAnimation);
    } else {
      goHelpButton.SetActive(false);
      if (IEHelpButtonAnimation != null) base.StopCoroutine(IEHelpButtonAnimation);
    }
  }

  /// <summary>
  /// Swaps the help button image between sprNPCMaster[0] and [1] every 0.2 s of accumulated
  /// deltaTime. WaitForSeconds(0) yields about once per frame, and the loop runs until the
  /// coroutine is stopped.
  /// </summary>
  private IEnumerator DoHelpButtonAnimationCR() {
    float timePassed = 0f;
    int charIdx = 0;
    while (true) {
      yield return new WaitForSeconds(0f);
      timePassed += Time.deltaTime;
      if (timePassed >= 0.2f) {
        timePassed = 0f;
        goHelpButton.transform.FindChild("Image").GetComponent<Image>().sprite = charSprites.sprNPCMaster[charIdx];
        charIdx = charIdx == 1 ? 0 : 1;
      }
    }
  }

  /// <summary>
  /// Ignored while the hero moves or gestures are blocked. Opening the panel blocks gestures and
  /// frame animation.
  /// </summary>
  public void OnHelpButtonClicked() {
    if (isMoving || stopDetectGesture) {
      return;
    }
    efManager.PlayEffect(EF.Effect.Select);
    bDoFrameAnimation = false;
    SetStopDetectGesture(true);
    goHelpPanel.SetActive(true);
    // The scroll list is reset to y = -245 on each opening, so the help always starts at the same
    // item.
    goHelpPanel.transform.FindChild("HelpScrollSnap").FindChild("List").localPosition = new Vector3(0f, -245f, 0f);
    IEHelpPanelAnimation = DoHelpPanelAnimationCR();
    base.StartCoroutine(IEHelpPanelAnimation);
  }

  /// <summary>
  /// Uses the same 0.2 s two-frame toggle on three NPC images of Item_01, looking the items up
  /// again on each tick.
  /// </summary>
  private IEnumerator DoHelpPanelAnimationCR() {
    float timePassed = 0f;
    int charIdx = 0;
    while (true) {
      yield return new WaitForSeconds(0f);
      timePassed += Time.deltaTime;
      if (timePassed >= 0.2f) {
        timePassed = 0f;
        Transform firstItem = goHelpPanel.transform.FindChild("HelpScrollSnap").FindChild("List").FindChild("Item_01");
        firstItem.FindChild("L1Image").GetComponent<Image>().sprite = charSprites.sprNPCMaster[charIdx];
        firstItem.FindChild("L7Image").GetComponent<Image>().sprite = charSprites.sprNPCGobler[charIdx];
        firstItem.FindChild("L8Image").GetComponent<Image>().sprite = charSprites.sprNPCMaster[charIdx];
        charIdx = charIdx == 1 ? 0 : 1;
      }
    }
  }

  /// <summary>
  /// Stops the panel animation started by OnHelpButtonClicked and gives gestures back.
  /// </summary>
  public void OnHelpPanelCloseButtonClicked() {
    base.StopCoroutine(IEHelpPanelAnimation);
    goHelpPanel.SetActive(false);
    SetStopDetectGesture(false);
    efManager.PlayEffect(EF.Effect.Close);
  }

  /// <summary>
  /// Each cell is reset to plain ground with a transparent overlay and empty text, then the overlay
  /// is chosen from checkPos. T, N, R and B match on the first character; e, J and G must match the
  /// whole string. An empty checkPos makes Substring throw, and unmatched codes stay plain ground.
  /// </summary>
  private void DrawSpriteAtPosition(string checkPos, int i, int j, bool bDoFadeInAnimation = true) {
    mapTileImages[i, j].sprite = sprGroundOff;
    objImages[i, j].sprite = objSprites.sprAlpha;
    objImages[i, j].transform.FindChild("Text").GetComponent<Text>().text = string.Empty;
    string kind = checkPos.Substring(0, 1);
    // Treasure cells also move the trophy text onto themselves; with several such cells, the last
    // one drawn holds it.
    if (kind.Equals("T") || kind.Equals("N")) {
      if (bDoFadeInAnimation) {
        objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();
      }
      objImages[i, j].sprite = dungeonSprites.sprTreasure;
      trophyMarkText.transform.localPosition = GetPositionByGameMapIndex(i, j);
      trophyMarkText.text = gameInfo.trophyStr;
    } else if (kind.Equals("R")) {
      if (bDoFadeInAnimation) {
        objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();
      }
      objImages[i, j].sprite = dungeonSprites.sprExitRoom;
      Vector3 roomPos = GetPositionByGameMapIndex(i, j);
      // An exit cell is checked against both exit A and exit B, so a cell at both positions gets
      // both marks.
      if (gameInfo.exitARoomPos.Y == i && gameInfo.exitARoomPos.X == j) {
        // The room name sits 28 units below the cell centre and the mark image 1 unit below it,
        // over its background.
        roomMarkAText.transform.localPosition = new Vector3(roomPos.x, roomPos.y - 28f);
        roomMarkAText.text = gameInfo.exitARoomName;
        roomMarkABGImage.transform.localPosition = roomPos;
        roomMarkAImage.sprite = menu.sprMapMark[int.Parse(util.GetMapMarkPNGName(gameInfo.exitARoomName))];
        roomMarkAImage.transform.localPosition = roomPos - new Vector3(0f, 1f, 0f);
      }
      if (gameInfo.exitBRoomPos.Y == i && gameInfo.exitBRoomPos.X == j) {
        roomMarkBText.transform.localPosition = new Vector3(roomPos.x, roomPos.y - 28f);
        roomMarkBText.text = gameInfo.exitBRoomName;
        roomMarkBBGImage.transform.localPosition = roomPos;
        roomMarkBImage.sprite = menu.sprMapMark[int.Parse(util.GetMapMarkPNGName(gameInfo.exitBRoomName))];
        roomMarkBImage.transform.localPosition = roomPos - new Vector3(0f, 1f, 0f);
      }
    } else if (kind.Equals("B") && checkPos.Length == 1) {
      if (bDoFadeInAnimation) {
        objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();
      }
      objImages[i, j].sprite = sprStone;
    } else if (kind.Equals("B")) {
      if (bDoFadeInAnimation) {
        objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();
      }
      objImages[i, j].sprite = objSprites.sprGroundOff[0];
    } else if (checkPos.Equals("e")) {
      if (bDoFadeInAnimation) {
        objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();
      }
      objImages[i, j].sprite = objSprites.sprEmpty;
    } else if (checkPos.Equals("J")) {
      if (bDoFadeInAnimation) {
        objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();
      }
      objImages[i, j].sprite = dungeonSprites.sprTreasure;
    } else if (checkPos.Equals("G")) {
      // The goblin cell also moves the goblin pop-up background under the goblin sprite.
      goblinMarkBGImage.transform.localPosition = GetPositionByGameMapIndex(i, j);
      goblinMarkBGImage.sprite = dungeonSprites.sprGoblerPopUp;
      if (bDoFadeInAnimation) {
        objImages[i, j].GetComponent<FadeIn>().RunFadeInScript();
      }
      objImages[i, j].sprite = dungeonSprites.sprGobler[0];
    }
  }

  /// <summary>
  /// For each monster kind, scans every monster and draws only those on cell (i, j), so the cost
  /// grows with cells times monsters. A dead monster found on the cell gets a transparent sprite.
  /// </summary>
  private void DrawMonsters(string checkPos, int i, int j, bool bDoFadeInAnimation = true) {
    for (int idx = 0; idx < gameInfo.monsterACount; idx++) {
      int monsterY = gameInfo.monsterAArrY[idx];
      int monsterX = gameInfo.monsterAArrX[idx];
      if (i != monsterY || j != monsterX) {
        continue;
      }
      if ((InfiniteModeGameInfo.MONSTERSTATUS)gameInfo.monsterAStatus[idx] == InfiniteModeGameInfo.MONSTERSTATUS.Alive) {
        // Kinds A and B share the monsterAnimationIdx frame; kind C uses monsterCAnimationIdx.
        monsterAImages[idx].sprite = objSprites.sprMonsterA[monsterAnimationIdx];
        monsterAImages[idx].transform.localPosition = GetPositionByGameMapIndex(monsterY, monsterX);
        monsterALowerMaskBGImage[idx].sprite = sprGroundOff;
        // Uses the same stone-below rule as the hero, reading the tile sprites set by the first
        // pass.
        if (monsterY < gameInfo.mapBottomIdx && objImages[monsterY + 1, monsterX].sprite == sprStone) {
          monsterALowerMaskImageParent[idx].sprite = objSprites.sprWhiteMask;
          monsterALowerMaskImage[idx].sprite = sprStone;
        } else {
          monsterALowerMaskImageParent[idx].sprite = objSprites.sprAlpha;
          monsterALowerMaskImage[idx].sprite = objSprites.sprAlpha;
        }
        monsterALowerMaskImageParent[idx].transform.localPosition = GetPositionByGameMapIndex(monsterY + 1, monsterX);
        // Monster masks sit 26 units up, against the hero's 23.
        monsterALowerMaskImageParent[idx].transform.localPosition += new Vector3(0f, 26f, 0f);
        if (bDoFadeInAnimation) {
          monsterAImages[idx].GetComponent<FadeIn>().RunFadeInScript();
          monsterALowerMaskImage[idx].GetComponent<FadeIn>().RunFadeInScript();
        }
      } else {
        monsterAImages[idx].sprite = objSprites.sprAlpha;
      }
    }
    for (int idx = 0; idx < gameInfo.monsterBCount; idx++) {
      int monsterY = gameInfo.monsterBArrY[idx];
      int monsterX = gameInfo.monsterBArrX[idx];
      if (i != monsterY || j != monsterX) {
        continue;
      }
      if ((InfiniteModeGameInfo.MONSTERSTATUS)gameInfo.monsterBStatus[idx] == InfiniteModeGameInfo.MONSTERSTATUS.Alive) {
        monsterBImages[idx].sprite = objSprites.sprMonsterB[monsterAnimationIdx];
        monsterBImages[idx].transform.localPosition = GetPositionByGameMapIndex(monsterY, monsterX);
        monsterBLowerMaskBGImage[idx].sprite = sprGroundOff;
        if (monsterY < gameInfo.mapBottomIdx && objImages[monsterY + 1, monsterX].sprite == sprStone) {
          monsterBLowerMaskImageParent[idx].sprite = objSprites.sprWhiteMask;
          monsterBLowerMaskImage[idx].sprite = sprStone;
        } else {
          monsterBLowerMaskImageParent[idx].sprite = objSprites.sprAlpha;
          monsterBLowerMaskImage[idx].sprite = objSprites.sprAlpha;
        }
        monsterBLowerMaskImageParent[idx].transform.localPosition = GetPositionByGameMapIndex(monsterY + 1, monsterX);
        monsterBLowerMaskImageParent[idx].transform.localPosition += new Vector3(0f, 26f, 0f);
        if (bDoFadeInAnimation) {
          monsterBImages[idx].GetComponent<FadeIn>().RunFadeInScript();
          monsterBLowerMaskImage[idx].GetComponent<FadeIn>().RunFadeInScript();
        }
      } else {
        monsterBImages[idx].sprite = objSprites.sprAlpha;
      }
    }
    for (int idx = 0; idx < gameInfo.monsterCCount; idx++) {
      int monsterY = gameInfo.monsterCArrY[idx];
      int monsterX = gameInfo.monsterCArrX[idx];
      if (i != monsterY || j != monsterX) {
        continue;
      }
      if ((InfiniteModeGameInfo.MONSTERSTATUS)gameInfo.monsterCStatus[idx] == InfiniteModeGameInfo.MONSTERSTATUS.Alive) {
        monsterCImages[idx].sprite = objSprites.sprMonsterC[monsterCAnimationIdx];
        monsterCImages[idx].transform.localPosition = GetPositionByGameMapIndex(monsterY, monsterX);
        monsterCLowerMaskBGImage[idx].sprite = sprGroundOff;
        // Kind C checks the map code "B" instead of the sprite. Only exact "B" draws stone, so the
        // result is the same.
        if (monsterY < gameInfo.mapBottomIdx && gameInfo.mapInfo[monsterY + 1, monsterX].Equals("B")) {
          monsterCLowerMaskImageParent[idx].sprite = objSprites.sprWhiteMask;
          monsterCLowerMaskImage[idx].sprite = sprStone;
        } else {
          monsterCLowerMaskImageParent[idx].sprite = objSprites.sprAlpha;
          monsterCLowerMaskImage[idx].sprite = objSprites.sprAlpha;
        }
        monsterCLowerMaskImageParent[idx].transform.localPosition = GetPositionByGameMapIndex(monsterY + 1, monsterX);
        monsterCLowerMaskImageParent[idx].transform.localPosition += new Vector3(0f, 26f, 0f);
        if (bDoFadeInAnimation) {
          monsterCImages[idx].GetComponent<FadeIn>().RunFadeInScript();
          monsterCLowerMaskImage[idx].GetComponent<FadeIn>().RunFadeInScript();
        }
      } else {
        monsterCImages[idx].sprite = objSprites.sprAlpha;
      }
    }
  }

  /// <summary>
  /// Stops coroutines, clears movement, and blocks gestures. It then saves InfiniteStart = 2 before
  /// handing the animation to gameOver.
  /// </summary>
  private void DoGameOverAnimation(GameOverScript.CAUSEOFDEATH cod = GameOverScript.CAUSEOFDEATH.Undefnied) {
    bDoTreasureRewardsEffect = false;
    base.StopAllCoroutines();
    bDoHeroHitByMonsterAnimation = false;
    isMoving = false;
    bDoFrameAnimation = true;
    SetStopDetectGesture(true);
    SecuredPlayerPrefs.SetInt("InfiniteStart", 2);
    SecuredPlayerPrefs.Save();
    gameOver.DoGameOverAnimation(cod);
  }

  /// <summary>
  /// Saves the room name and InfiniteStart = 3, then sets lives and swords. A scroll gives 5 each
  /// with the hair band and 3 without; a video ad gives 1 each. Everything is saved before
  /// ContinueGame is called.
  /// </summary>
  private void ContinueGameWithRevival(bool bUseScroll = false) {
    SecuredPlayerPrefs.SetString("InfiniteRoomName", gameInfo.roomName);
    SecuredPlayerPrefs.SetInt("InfiniteStart", 3);
    if (bUseScroll) {
      SecuredPlayerPrefs.SetInt("InfiniteLifeCount", bHairBandPurchased ? 5 : 3);
      SecuredPlayerPrefs.SetInt("InfiniteSwordCount", bHairBandPurchased ? 5 : 3);
    } else {
      SecuredPlayerPrefs.SetInt("InfiniteLifeCount", 1);
      SecuredPlayerPrefs.SetInt("InfiniteSwordCount", 1);
    }
    SecuredPlayerPrefs.Save();
    // Set before UnbeatableAnimationCR starts, whose loop runs only while this flag stays true.
    bJustRevivedBefore = true;
    IncreasePlayCount();
    ContinueGame();
    base.StartCoroutine(UnbeatableAnimationCR());
  }

  /// <summary>
  /// Alpha follows PingPong(Time.time, 1), rising 0 to 1 and back over 2 s; for example Time.time
  /// 1.5 gives alpha 0.5. When the flag clears, full opacity is restored.
  /// </summary>
  private IEnumerator UnbeatableAnimationCR() {
    while (bJustRevivedBefore) {
      yield return new WaitForSeconds(0f);
      characterImage.color = new Color(1f, 1f, 1f, Mathf.PingPong(Time.time, 1f));
    }
    characterImage.color = new Color(1f, 1f, 1f, 1f);
  }

  /// <summary>
  /// Hair-band owners never get an interstitial; for others it depends on the play-count check. The
  /// revival pop-up follows the ad, or comes at once when none is shown.
  /// </summary>
  public void GameOverContinueButtonClicked() {
    efManager.PlayEffect(EF.Effect.Select);
    if (bHairBandPurchased) {
      SetShowInterstitial(false);
    } else {
      CheckPlayCountConditionAndDetermineSetToShowInterstitial(false);
    }
    ShowInterstitialWhenConditionSatisfiedAndDoActionAfterShowingOrNow(ActionAfterShowingInterstitial.RevivalPopUp);
  }

  /// <summary>
  /// Waits to the end of the frame before attaching to Canvas with worldPositionStays false, so the
  /// panel takes canvas-local layout. The fixed name lets OnShopPopUpClosed find it.
  /// </summary>
  private IEnumerator CallRevivalPopUp() {
    GameObject popUp = Instantiate(Resources.Load<GameObject>("Prefabs/RevivalPopUpPanel").gameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
    yield return new WaitForEndOfFrame();
    popUp.transform.SetParent(GameObject.Find("Canvas").transform, false);
    popUp.name = "RevivalPopUpPanel";
  }

  /// <summary>
  /// Retry logs "no_retry" and starts a fresh game, so nothing is revived.
  /// </summary>
  public void OnRevivalPopUpRetryButtonClicked() {
    gameOver.HideGameOverPanel();
    dict.Clear();
    dict["resurrected_by"] = "no_retry";
    Analytics.CustomEvent("DungeonModeResurrect", dict);
    StartNewGame();
  }

  /// <summary>
  /// Refreshes the scroll label from ScrollCount; this method reads the count and doesn't change
  /// it.
  /// </summary>
  public void OnUseScrollButtonClicked() {
    gameOver.HideGameOverPanel();
    dict.Clear();
    dict["resurrected_by"] = "scroll";
    Analytics.CustomEvent("DungeonModeResurrect", dict);
    goScrollSwordBox.transform.FindChild("ScrollCountValue").GetComponent<Text>().text = SecuredPlayerPrefs.GetInt("ScrollCount", 0).ToString();
    ContinueGameWithRevival(true);
  }

  /// <summary>
  /// The ad path ends here; revival continues in OnRevivalShowRewardVideoFinished once the video
  /// finishes.
  /// </summary>
  public void OnRevivalRewardVideoButtonClicked() {
    gameOver.HideGameOverPanel();
    unityAdsManager.RefreshGameSceneObject();
    unityAdsManager.ShowAdsButtonClicked(ZENRATIAUnityAdsScript.VIDEOADS_CALLSTATUS.REVIVAL, 0);
  }

  private void OnRevivalShowRewardVideoFinished() {
    // ShowAdsStatus is reset to Undefined before the revival, and the revival gives 1 life and 1
    // sword.
    SecuredPlayerPrefs.SetInt("ShowAdsStatus", (int)ZENRATIAUnityAdsScript.VIDEOADS_CALLSTATUS.Undefined);
    SecuredPlayerPrefs.Save();
    dict.Clear();
    dict["resurrected_by"] = "video_ads";
    Analytics.CustomEvent("DungeonModeResurrect", dict);
    ContinueGameWithRevival(false);
  }

  /// <summary>
  /// The shop can't open during a move or while gestures are blocked, and it blocks gestures while
  /// it is open.
  /// </summary>
  public void OnCallShopButtonClicked(int itemno) {
    if (isMoving || stopDetectGesture) {
      return;
    }
    efManager.PlayEffect(EF.Effect.Select);
    SetStopDetectGesture(true);
    base.StartCoroutine(CallShopPopUp(itemno));
  }

  private IEnumerator CallShopPopUp(int itemno) {
    GameObject popUp = Instantiate(Resources.Load<GameObject>("Prefabs/ShopPopUpPanel").gameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
    yield return new WaitForEndOfFrame();
    popUp.transform.SetParent(GameObject.Find("Canvas").transform, false);
    popUp.name = "ShopPopUpPanel";
    ShopPopUpScript shop = popUp.transform.FindChild("ShopManager").GetComponent<ShopPopUpScript>();
    shop.DoShineAnimation(itemno);
    // Item 4 also highlights item 5.
    if (itemno == 4) {
      shop.DoShineAnimation(5);
    }
  }

  public void OnShopPopUpClosed() {
    // Gestures resume only when no revival pop-up exists and the menu's parent is inactive, so
    // closing the shop doesn't unblock input under those panels.
    if (GameObject.Find("RevivalPopUpPanel") == null && !menu.transform.parent.gameObject.activeSelf) {
      SetStopDetectGesture(false);
    }
    txtGoldBoxCurrentHave.text = util.GetGold().ToString();
  }

  public void OnShopPopUpBuyHairBandSuccess() {
    // Re-reads the purchase flag, then sets lives and swords to 5 regardless of their current
    // values before redrawing the counters.
    bHairBandPurchased = SecuredPlayerPrefs.GetInt("BetaHairBandPurchased", 0) == 1;
    ReArrangeForHairBandUser();
    myAdmob.HideAndDestroyAll();
    SecuredPlayerPrefs.SetInt("InfiniteLifeCount", 5);
    SecuredPlayerPrefs.SetInt("InfiniteSwordCount", 5);
    SecuredPlayerPrefs.Save();
    DrawLifeSwordGold();
  }

  public void OnShopPopUpBuyScrollSuccess() {
    goScrollSwordBox.transform.FindChild("ScrollCountValue").GetComponent<Text>().text = SecuredPlayerPrefs.GetInt("ScrollCount", 0).ToString();
  }

  public void OnShopPopUpBuyPortalSuccess() {
  }

  public void OnShopPopUpBuyGoldPack1Success() {
  }

  public void OnShopPopUpBuyGoldPack2Success() {
  }

  /// <summary>
  /// Counts are raised to at least the base (5 with the hair band, else 3) and never lowered. With
  /// base 3, a stored life of 1 becomes 3 and a stored 4 stays 4. The InfiniteMode scene is then
  /// reloaded.
  /// </summary>
  public void OnPortalPopUpYesClicked() {
    bHairBandPurchased = SecuredPlayerPrefs.GetInt("BetaHairBandPurchased", 0) == 1;
    int baseCount = bHairBandPurchased ? 5 : 3;
    SecuredPlayerPrefs.SetInt("InfiniteLifeCount", baseCount > SecuredPlayerPrefs.GetInt("InfiniteLifeCount", 0) ? baseCount : SecuredPlayerPrefs.GetInt("InfiniteLifeCount", 0));
    SecuredPlayerPrefs.SetInt("InfiniteSwordCount", baseCount > SecuredPlayerPrefs.GetInt("InfiniteSwordCount", 0) ? baseCount : SecuredPlayerPrefs.GetInt("InfiniteSwordCount", 0));
    SecuredPlayerPrefs.Save();
    base.StartCoroutine(LoadScene("InfiniteMode", 1f));
  }

  /// <summary>
  /// Only MonsterB kills are counted, capped at 100000000. Achievement unlocks at 10 and 100 are
  /// called again on every later kill.
  /// </summary>
  private void DoMonsterKillAnimation(DIRECTION dir, GameOverScript.CAUSEOFDEATH cod) {
    if (cod == GameOverScript.CAUSEOFDEATH.MonsterB) {
      int killCount = SecuredPlayerPrefs.GetInt("KillGoblinAccCount", 0);
      killCount++;
      if (killCount >= 100000000) {
        killCount = 100000000;
      }
      if (killCount >= 100) {
        GSC.GameServiceClass.Instance.UnlockAchievement("ACHIEVEMENT_ID_KILL_GOBLIN_100", false);
      }
      if (killCount >= 10) {
        GSC.GameServiceClass.Instance.UnlockAchievement("ACHIEVEMENT_ID_KILL_GOBLIN_10", false);
      }
      SecuredPlayerPrefs.SetInt("KillGoblinAccCount", killCount);
    }
    // The monster is removed before the animation, and queued input is dropped via nextMove. The
    // cod value is cast straight to KILLMONSTERTYPE, so both enums must line up.
    RemoveMonster(cod);
    SetStopDetectGesture(true);
    nextMove = DIRECTION.Undefined;
    killMonster.DoKillMonsterAnimation((KillMonsterScript.KILLMONSTERTYPE)cod);
    base.StartCoroutine(CheckKillMonsterAnimationFinished(dir));
  }

  /// <summary>
  /// Polls each frame until the kill animation stops and its queue is empty. Only then does the
  /// move continue in dir and gestures come back.
  /// </summary>
  private IEnumerator CheckKillMonsterAnimationFinished(DIRECTION dir) {
    while (killMonster.BDoFrameAnimation || killMonster.GetKillMonsterQueueCount() > 0) {
      yield return new WaitForSeconds(0f);
    }
    ContinueMove(dir);
    SetStopDetectGesture(false);
  }

  /// <summary>
  /// Marks dead every monster of the given kind standing on the hero's cell, using the Y list's
  /// Count. Other causes change nothing.
  /// </summary>
  private void RemoveMonster(GameOverScript.CAUSEOFDEATH cod) {
    if (cod == GameOverScript.CAUSEOFDEATH.MonsterA) {
      for (int idx = 0; idx < gameInfo.monsterAArrY.Count; idx++) {
        if (gameInfo.monsterAArrY[idx] == gameInfo.charPos.Y && gameInfo.monsterAArrX[idx] == gameInfo.charPos.X) {
          gameInfo.monsterAStatus[idx] = InfiniteModeGameInfo.MONSTERSTATUS.Dead;
          monsterAImages[idx].sprite = objSprites.sprAlpha;
        }
      }
    } else if (cod == GameOverScript.CAUSEOFDEATH.MonsterB) {
      for (int idx = 0; idx < gameInfo.monsterBArrY.Count; idx++) {
        if (gameInfo.monsterBArrY[idx] == gameInfo.charPos.Y && gameInfo.monsterBArrX[idx] == gameInfo.charPos.X) {
          gameInfo.monsterBStatus[idx] = InfiniteModeGameInfo.MONSTERSTATUS.Dead;
          monsterBImages[idx].sprite = objSprites.sprAlpha;
        }
      }
    } else if (cod == GameOverScript.CAUSEOFDEATH.MonsterC) {
      for (int idx = 0; idx < gameInfo.monsterCArrY.Count; idx++) {
        if (gameInfo.monsterCArrY[idx] == gameInfo.charPos.Y && gameInfo.monsterCArrX[idx] == gameInfo.charPos.X) {
          gameInfo.monsterCStatus[idx] = InfiniteModeGameInfo.MONSTERSTATUS.Dead;
          monsterCImages[idx].sprite = objSprites.sprAlpha;
        }
      }
    }
  }

  /// <summary>
  /// Being hit also removes the monster, resets the hit timer and starts the hit animation for dir.
  /// </summary>
  private void DoHitByMonsterAnimation(DIRECTION dir, GameOverScript.CAUSEOFDEATH cod) {
    RemoveMonster(cod);
    timePassedForHeroHitByMonsterAnimation = 0f;
    base.StartCoroutine(HitByMonsterAnimationCR(dir));
  }
}
