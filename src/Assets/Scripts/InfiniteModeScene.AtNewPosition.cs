/*
 * Decides what happens once the hero has stepped onto a new grid cell in infinite mode, and runs
 * the goblin shop purchase and the map-piece help panel. DoActionAtNewPosition first waits until
 * both monster groups stop moving. It then branches on the first character of the map cell: exit
 * and treasure rooms trigger a phase clear, treasure spots grant a random reward persisted through
 * SecuredPlayerPrefs, goblin cells roll two shop items into gameInfo, and any other cell calls
 * MoveMonsterB. GoblinShopLeftButtonClicked spends gold on gameInfo.leftItem and reshapes the shop
 * panel. The sprite-toggling coroutines loop forever, so they are stored in IEnumerator fields
 * that are later passed to StopCoroutine.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public partial class InfiniteModeScene : MonoBehaviour {

	/// <summary>
	/// Resumes the interrupted move at once, then flashes the hero sprite for about one second. If
	/// a flash is already running, the coroutine only resumes the move and ends, so repeated hits
	/// don't restart or stack the one-second timer.
	/// </summary>
	IEnumerator HitByMonsterAnimationCR(DIRECTION dir)
	{
		// Runs before the flag check, so the hero keeps moving even when no new flash is started.
		ContinueMove(dir);

		if (!bDoHeroHitByMonsterAnimation)
		{
			bDoHeroHitByMonsterAnimation = true;

			while (bDoHeroHitByMonsterAnimation)
			{
				// WaitForSeconds(0) yields for roughly one frame, so the timer grows by one
				// deltaTime per frame, about 60 steps at 60 fps before it reaches 1.
				yield return new WaitForSeconds(0);
				timePassedForHeroHitByMonsterAnimation += Time.deltaTime;

				// PingPong over 0.5 keeps alpha between 0 and 0.5 with a one-second cycle, so the
				// sprite never reaches full opacity while flashing. For example, Time.time 0.7
				// gives alpha 0.3.
				characterImage.color = new Color(1, 1, 1, Mathf.PingPong(Time.time, 0.5f));

				// At the end of the flash, both the flag and the timer are reset and alpha is
				// restored to 1, so the next hit starts a fresh one-second flash.
				if (timePassedForHeroHitByMonsterAnimation >= 1f)
				{
					bDoHeroHitByMonsterAnimation = false;
					timePassedForHeroHitByMonsterAnimation = 0;
					characterImage.color = new Color(1, 1, 1, 1f);
				}
			}
		}
	}

	/// <summary>
	/// Restarts movement in the given direction by calling the matching Move method with true.
	/// </summary>
	void ContinueMove(DIRECTION dir)
	{
		// isMoving is cleared before the Move call, so the call starts from a not-moving state.
		isMoving = false;

		// DIRECTION.Undefined or any other value matches no case, so only isMoving is cleared.
		switch(dir)
		{
			case DIRECTION.Up:
				MoveUp(true);
				break;
			case DIRECTION.Down:
				MoveDown(true);
				break;
			case DIRECTION.Left:
				MoveLeft(true);
				break;
			case DIRECTION.Right:
				MoveRight(true);
				break;
		}
	}

	/// <summary>
	/// Resolves the effect of the cell under gameInfo.charPos after a move. Any first character
	/// other than N, T, R, J or G falls through to MoveMonsterB(DIRECTION.Undefined).
	/// </summary>
	IEnumerator DoActionAtNewPosition(DIRECTION dir)
	{
		// Monster B movement must finish before monster C is checked. Only when both are done is
		// the cell read, so the cell effect never overlaps monster animation.
		while (!IsAllMonsterBMovingFinished())
			yield return new WaitForSeconds(0.0f);

		while (!IsAllMonsterCMovingFinished())
			yield return new WaitForSeconds(0.0f);
			
		timePassedForCharRestAnimation = 0;
		string checkPos;

		// mapInfo is indexed as [row, column], so Y comes first. Each cell string needs at least
		// one character for the Substring(0, 1) checks below.
		checkPos = gameInfo.mapInfo[gameInfo.charPos.Y, gameInfo.charPos.X];

		if (checkPos.Substring(0, 1).Equals("N")) // 그대로 나가면 된다.
		{
			efManager.PlayEffect(EF.Effect.QuestComplete);
			
			DoPhaseClearAnimationAndIncreasePhaseNumber();
			bDoFrameAnimation = true;
		}
		else if (checkPos.Substring(0, 1).Equals("T")) // 보물을 획득하는 방
		{
			efManager.PlayEffect(EF.Effect.QuestComplete);
			efManager.PlayEffect(EF.Effect.GetQuestItem);
			
			DoPhaseClearAnimationAndIncreasePhaseNumber();
			bDoFrameAnimation = true;
		}
		else if (checkPos.Substring(0, 1).Equals("R")) // 방과 방 사이의 길
		{
			efManager.PlayEffect(EF.Effect.GoToNextLevel);

			// An R cell clears the phase only when the hero stands exactly on exitARoomPos or
			// exitBRoomPos. On any other R cell only the sound plays.
			if (gameInfo.charPos.Y == gameInfo.exitARoomPos.Y && gameInfo.charPos.X == gameInfo.exitARoomPos.X)
			{
				DoPhaseClearAnimationAndIncreasePhaseNumber();
			}
			else if (gameInfo.charPos.Y == gameInfo.exitBRoomPos.Y && gameInfo.charPos.X == gameInfo.exitBRoomPos.X)
			{
				DoPhaseClearAnimationAndIncreasePhaseNumber();
			}

			// Set for every R cell, whether or not the phase was cleared.
			bDoFrameAnimation = true;
		}
		else if (checkPos.Substring(0, 1).Equals("J")) // 보물을 얻을 수 있는 곳
		{
			// Gesture input is stopped before the reward panel is shown.
			SetStopDetectGesture(true);

			efManager.PlayEffect(EF.Effect.GetQuestItem);
			
			// The cell becomes "." and its object sprite is blanked, so the treasure can't be
			// collected twice from the same cell.
			gameInfo.mapInfo[gameInfo.charPos.Y, gameInfo.charPos.X] = ".";
			objImages[gameInfo.charPos.Y, gameInfo.charPos.X].sprite = objSprites.sprAlpha;
			SecuredPlayerPrefs.SetString("LastGotTreasureRoomName", gameInfo.roomName);
			SecuredPlayerPrefs.Save();

			// isMoving is set to true after gesture detection is stopped.
			isMoving = true;

			// Random.Range with ints excludes the upper bound, so rand is 0 to 99. Life, sword and
			// gold each get 30 values (30%), scroll and portal each get 5 (5%). The final rand <
			// 100 branch therefore catches every remaining value.
			int rand = Random.Range(0, 100);

			if (rand < 30) // 목숨 획득
			{
				SecuredPlayerPrefs.SetInt("InfiniteLifeCount", SecuredPlayerPrefs.GetInt("InfiniteLifeCount", 0) + 1);
				SecuredPlayerPrefs.Save();
				gotTreasureImage.sprite = dungeonSprites.sprLife;
				gotTreasureImage.SetNativeSize();
				((RectTransform)gotTreasureImage.transform).localPosition = new Vector3(0, 100);
				((RectTransform)gotTreasureImage.transform).localScale = new Vector3(3, 3, 3);

				ShowTreasureAnimationPanel(false, localString.GetLocalizedStringInDungeonMode("DUNGEON_TREASURE_LIFE"));
			}
			else if (rand < 60) // 칼 획득
			{
				SecuredPlayerPrefs.SetInt("InfiniteSwordCount", SecuredPlayerPrefs.GetInt("InfiniteSwordCount", 0) + 1);
				SecuredPlayerPrefs.Save();
				gotTreasureImage.sprite = dungeonSprites.sprSword;
				gotTreasureImage.SetNativeSize();
				((RectTransform)gotTreasureImage.transform).localPosition = new Vector3(0, 100);
				((RectTransform)gotTreasureImage.transform).localScale = new Vector3(3, 3, 3);

				ShowTreasureAnimationPanel(false, localString.GetLocalizedStringInDungeonMode("DUNGEON_TREASURE_SWORD"));
			}
			else if (rand < 90) // 황금 획득
			{
				// Gold is stored through util rather than SecuredPlayerPrefs, and each find adds a
				// flat 100.
				util.SetGold(util.GetGold() + 100);
				gotTreasureImage.sprite = dungeonSprites.sprGold;
				gotTreasureImage.SetNativeSize();
				((RectTransform)gotTreasureImage.transform).localPosition = new Vector3(0, 100);
				((RectTransform)gotTreasureImage.transform).localScale = new Vector3(3, 3, 3);

				ShowTreasureAnimationPanel(false, localString.GetLocalizedStringInDungeonMode("DUNGEON_TREASURE_GOLD"));
			}
			else if (rand < 95) // 스크롤
			{
				SecuredPlayerPrefs.SetInt("ScrollCount", SecuredPlayerPrefs.GetInt("ScrollCount", 0) + 1);
				SecuredPlayerPrefs.Save();
				gotTreasureImage.sprite = dungeonSprites.sprScroll;
				gotTreasureImage.SetNativeSize();
				((RectTransform)gotTreasureImage.transform).localPosition = new Vector3(0, 100);
				((RectTransform)gotTreasureImage.transform).localScale = new Vector3(2, 2, 2);

				ShowTreasureAnimationPanel(false, localString.GetLocalizedStringInDungeonMode("DUNGEON_TREASURE_SCROLL"));
			}
			else if (rand < 100) // 포탈
			{
				SecuredPlayerPrefs.SetInt("PortalCount", SecuredPlayerPrefs.GetInt("PortalCount", 0) + 1);
				SecuredPlayerPrefs.Save();
				gotTreasureImage.sprite = dungeonSprites.sprPortal;
				// The portal image sits at y 112 instead of 100 and, like the scroll, is scaled 2
				// rather than 3.
				gotTreasureImage.SetNativeSize();
				((RectTransform)gotTreasureImage.transform).localPosition = new Vector3(0, 112);
				((RectTransform)gotTreasureImage.transform).localScale = new Vector3(2, 2, 2);

				ShowTreasureAnimationPanel(false, localString.GetLocalizedStringInDungeonMode("DUNGEON_TREASURE_PORTAL"));
			}

			bDoFrameAnimation = true;
		}
		else if (checkPos.Substring(0, 1).Equals("G")) // 고블링상점
		{
			efManager.PlayEffect(EF.Effect.GoblinTalks);

			gameInfo.mapInfo[gameInfo.charPos.Y, gameInfo.charPos.X] = ".";
			gameInfo.goblinCount = 0;
			objImages[gameInfo.charPos.Y, gameInfo.charPos.X].sprite = objSprites.sprAlpha;
			goblinMarkBGImage.sprite = objSprites.sprAlpha;

			// Each shop slot is rolled in two steps. A first roll of 0 to 89 (90%) picks among map
			// piece, life and sword, a roll of 90 to 94 gives scroll (5%), and 95 to 99 gives
			// portal (5%).
			int itemRand = 0;
			itemRand = Random.Range(0, 100);

			if (itemRand < 90)
			{
				// Once AllTreasureFoundOrMapPieceGot is true, Range(1, 3) yields only 1 or 2. Map
				// piece is then excluded, and life and sword each take 45%.
				if (gameInfo.AllTreasureFoundOrMapPieceGot())
					itemRand = Random.Range(1, 3);
				else
					itemRand = Random.Range(0, 3);
			}
			else if (itemRand < 95)
				itemRand = 3;
			else if (itemRand < 100)
				itemRand = 4;

			if (itemRand == 0)
				gameInfo.leftItem = InfiniteModeGameInfo.GOBLINSHOPITEM.MapPiece;
			else if (itemRand == 1)
				gameInfo.leftItem = InfiniteModeGameInfo.GOBLINSHOPITEM.Life;
			else if (itemRand == 2)
				gameInfo.leftItem = InfiniteModeGameInfo.GOBLINSHOPITEM.Sword;
			else if (itemRand == 3)
				gameInfo.leftItem = InfiniteModeGameInfo.GOBLINSHOPITEM.Scroll;
			else if (itemRand == 4)
				gameInfo.leftItem = InfiniteModeGameInfo.GOBLINSHOPITEM.Portal;

			// The right slot is rolled independently of the left one, so both slots can hold the
			// same item.
			itemRand = Random.Range(0, 100);

			if (itemRand < 90)
			{
				if (gameInfo.AllTreasureFoundOrMapPieceGot())
					itemRand = Random.Range(1, 3);
				else
					itemRand = Random.Range(0, 3);
			}
			else if (itemRand < 95)
				itemRand = 3;
			else if (itemRand < 100)
				itemRand = 4;

			if (itemRand == 0)
				gameInfo.rightItem = InfiniteModeGameInfo.GOBLINSHOPITEM.MapPiece;
			else if (itemRand == 1)
				gameInfo.rightItem = InfiniteModeGameInfo.GOBLINSHOPITEM.Life;
			else if (itemRand == 2)
				gameInfo.rightItem = InfiniteModeGameInfo.GOBLINSHOPITEM.Sword;
			else if (itemRand == 3)
				gameInfo.rightItem = InfiniteModeGameInfo.GOBLINSHOPITEM.Scroll;
			else if (itemRand == 4)
				gameInfo.rightItem = InfiniteModeGameInfo.GOBLINSHOPITEM.Portal;

			// Both buttons show the same price string from gameInfo.goblinShopItemPrice.
			goblinShopPanel.transform.FindChild("LeftButton").FindChild("PriceText").GetComponent<Text>().text = gameInfo.goblinShopItemPrice;
			goblinShopPanel.transform.FindChild("RightButton").FindChild("PriceText").GetComponent<Text>().text = gameInfo.goblinShopItemPrice;

			goblinShopPanel.transform.FindChild("UpperDialogPanel").FindChild("GoblinDialogText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_MSG");
			ShowGoblinShopPanel();
		}
		else
			MoveMonsterB(DIRECTION.Undefined);
	}

	/// <summary>
	/// Plays the GetItem sound after a delay of sec seconds without blocking the caller.
	/// </summary>
	void PlayItemGetEffect(float sec)
	{
		StartCoroutine(PlayaItemGetEffectWithDelay(sec));
	}

	IEnumerator PlayaItemGetEffectWithDelay(float sec)
	{
		yield return new WaitForSeconds(sec);
		efManager.PlayEffect(EF.Effect.GetItem);
	}
	
	/// <summary>
	/// Buys gameInfo.leftItem if the player can afford it. The price is parsed from a string each
	/// time, so it must hold a valid integer or int.Parse throws.
	/// </summary>
	public void GoblinShopLeftButtonClicked()
	{
		// A price exactly equal to the current gold is allowed, which leaves the gold at 0.
		if (int.Parse(gameInfo.goblinShopItemPrice) <= util.GetGold())
		{
			efManager.PlayEffect(EF.Effect.GetItem);

			// Gold is deducted before the item is granted.
			util.SetGold(util.GetGold() - int.Parse(gameInfo.goblinShopItemPrice));

			// Each non-map case raises a persisted counter and shows afterChooseButtonCG over the
			// left button with the item text and sprite. Life and sword images are scaled 2, while
			// scroll and portal are scaled 1.
			switch (gameInfo.leftItem)
			{
				case InfiniteModeGameInfo.GOBLINSHOPITEM.Life:
					SecuredPlayerPrefs.SetInt("InfiniteLifeCount", SecuredPlayerPrefs.GetInt("InfiniteLifeCount", 0) + 1);
					SecuredPlayerPrefs.Save();

					afterChooseButtonCG.alpha = 1;
					afterChooseButtonCG.blocksRaycasts = true;
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("ResultText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_LIFE");
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("GotItemImage").GetComponent<Image>().sprite = dungeonSprites.sprLife;
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("GotItemImage").GetComponent<Image>().SetNativeSize();
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("GotItemImage").localScale = new Vector3(2.0f, 2.0f, 2.0f);
					afterChooseButtonCG.transform.localPosition = goblinShopPanel.transform.FindChild("LeftButton").transform.localPosition;
					goblinShopPanel.transform.FindChild("UpperDialogPanel").FindChild("GoblinDialogText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_BYE");
					break;
				case InfiniteModeGameInfo.GOBLINSHOPITEM.Sword:
					SecuredPlayerPrefs.SetInt("InfiniteSwordCount", SecuredPlayerPrefs.GetInt("InfiniteSwordCount", 0) + 1);
					SecuredPlayerPrefs.Save();

					afterChooseButtonCG.alpha = 1;
					afterChooseButtonCG.blocksRaycasts = true;
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("ResultText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_SWORD");
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("GotItemImage").GetComponent<Image>().sprite = dungeonSprites.sprSword;
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("GotItemImage").GetComponent<Image>().SetNativeSize();
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("GotItemImage").localScale = new Vector3(2.0f, 2.0f, 2.0f);
					afterChooseButtonCG.transform.localPosition = goblinShopPanel.transform.FindChild("LeftButton").transform.localPosition;
					goblinShopPanel.transform.FindChild("UpperDialogPanel").FindChild("GoblinDialogText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_BYE");
					break;
				case InfiniteModeGameInfo.GOBLINSHOPITEM.Scroll:
					SecuredPlayerPrefs.SetInt("ScrollCount", SecuredPlayerPrefs.GetInt("ScrollCount", 0) + 1);
					SecuredPlayerPrefs.Save();

					afterChooseButtonCG.alpha = 1;
					afterChooseButtonCG.blocksRaycasts = true;
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("ResultText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_SCROLL");
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("GotItemImage").GetComponent<Image>().sprite = dungeonSprites.sprScroll;
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("GotItemImage").GetComponent<Image>().SetNativeSize();
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("GotItemImage").localScale = new Vector3(1f, 1f, 1f);
					afterChooseButtonCG.transform.localPosition = goblinShopPanel.transform.FindChild("LeftButton").transform.localPosition;
					goblinShopPanel.transform.FindChild("UpperDialogPanel").FindChild("GoblinDialogText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_BYE");
					// Only the scroll purchase refreshes the on-screen scroll count here.
					goScrollSwordBox.transform.FindChild("ScrollCountValue").GetComponent<Text>().text = SecuredPlayerPrefs.GetInt("ScrollCount", 0).ToString();
					break;
				case InfiniteModeGameInfo.GOBLINSHOPITEM.Portal:
					SecuredPlayerPrefs.SetInt("PortalCount", SecuredPlayerPrefs.GetInt("PortalCount", 0) + 1);
					SecuredPlayerPrefs.Save();

					afterChooseButtonCG.alpha = 1;
					afterChooseButtonCG.blocksRaycasts = true;
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("ResultText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_PORTAL");
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("GotItemImage").GetComponent<Image>().sprite = dungeonSprites.sprPortal;
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("GotItemImage").GetComponent<Image>().SetNativeSize();
					afterChooseButtonCG.GetComponent<Button>().transform.FindChild("GotItemImage").localScale = new Vector3(1f, 1f, 1f);
					afterChooseButtonCG.transform.localPosition = goblinShopPanel.transform.FindChild("LeftButton").transform.localPosition;
					goblinShopPanel.transform.FindChild("UpperDialogPanel").FindChild("GoblinDialogText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_BYE");
					break;
				// A map piece uses its own result panel, afterChooseButtonMapPieceCG, instead of
				// afterChooseButtonCG.
				case InfiniteModeGameInfo.GOBLINSHOPITEM.MapPiece:
					afterChooseButtonMapPieceCG.alpha = 1;
					afterChooseButtonMapPieceCG.blocksRaycasts = true;
					afterChooseButtonMapPieceCG.transform.localPosition = goblinShopPanel.transform.FindChild("LeftButton").transform.localPosition;
					string mapACellCode = string.Empty;
					string mapBCellCode = string.Empty;
					// The trophy is chosen in order: mapA if CheckTreasureGotByTrophyName returns
					// 0 for it, otherwise mapB under the same test, otherwise a random trophy from
					// GetRandomMapPieceTrophyStr.
					string treasureTrophyStr = gameInfo.CheckTreasureGotByTrophyName(gameInfo.mapPieceInfo.mapA) == 0 ? gameInfo.mapPieceInfo.mapA :
						(gameInfo.CheckTreasureGotByTrophyName(gameInfo.mapPieceInfo.mapB) == 0 ? gameInfo.mapPieceInfo.mapB : gameInfo.GetRandomMapPieceTrophyStr());

					// Fills both cell codes through ref parameters. The two cell codes then choose
					// the map-mark sprites by parsing GetMapMarkPNGName as an index into
					// sprMapMark.
					util.GetLastRoomABToFindTreasure(treasureTrophyStr, ref mapACellCode, ref mapBCellCode);

					afterChooseButtonMapPieceCG.transform.FindChild("GotItemImage").FindChild("MapAImage").GetComponent<Image>().sprite = menu.sprMapMark[int.Parse(util.GetMapMarkPNGName(mapACellCode))];
					afterChooseButtonMapPieceCG.transform.FindChild("GotItemImage").FindChild("MapBImage").GetComponent<Image>().sprite = menu.sprMapMark[int.Parse(util.GetMapMarkPNGName(mapBCellCode))];

					// GotTrophy holds one character per trophy, and the default is a string of
					// zeros.
					string treasureIdxStr = SecuredPlayerPrefs.GetString("GotTrophy", "0000000000000000000000000000000");
					// The number after the first two characters of treasureTrophyStr is taken as a
					// one-based position, and that character is replaced with "2" while the length
					// stays the same. For example, a number of 5 keeps characters 0 to 3, writes
					// "2" at index 4 and appends the rest from index 5. The number must lie
					// between 1 and the string length.
					treasureIdxStr = treasureIdxStr.Substring(0, int.Parse(treasureTrophyStr.Substring(2, treasureTrophyStr.Length - 2)) - 1) + "2" + treasureIdxStr.Substring(int.Parse(treasureTrophyStr.Substring(2, treasureTrophyStr.Length - 2)), treasureIdxStr.Length - int.Parse(treasureTrophyStr.Substring(2, treasureTrophyStr.Length - 2)));
					SecuredPlayerPrefs.SetString("GotTrophy", treasureIdxStr);
					SecuredPlayerPrefs.Save();

					afterChooseButtonMapPieceCG.GetComponent<Button>().transform.FindChild("ResultText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_MAPPIECE");
					goblinShopPanel.transform.FindChild("UpperDialogPanel").FindChild("GoblinDialogText").GetComponent<Text>().text = localString.GetLocalizedStringInDungeonMode("DUNGEON_GOBLER_BYEMAP");

 					// Refreshes the trophy list after the changed GotTrophy string has been saved.
 					menu.RefreshTrophyListPanel();
					// Help 창 갱신하기.

 					goMPHelpPanel.transform.FindChild("HelpScrollSnap").FindChild("List").FindChild("Item_01").FindChild("L2Image").FindChild("MapAImage").GetComponent<Image>().sprite = menu.sprMapMark[int.Parse(util.GetMapMarkPNGName(mapACellCode))];
 					// L2Image shows both map marks, L3Image only map A and L4Image only map B.
 					goMPHelpPanel.transform.FindChild("HelpScrollSnap").FindChild("List").FindChild("Item_01").FindChild("L2Image").FindChild("MapBImage").GetComponent<Image>().sprite = menu.sprMapMark[int.Parse(util.GetMapMarkPNGName(mapBCellCode))];
 					goMPHelpPanel.transform.FindChild("HelpScrollSnap").FindChild("List").FindChild("Item_01").FindChild("L3Image").FindChild("MapAImage").GetComponent<Image>().sprite = menu.sprMapMark[int.Parse(util.GetMapMarkPNGName(mapACellCode))];
 					goMPHelpPanel.transform.FindChild("HelpScrollSnap").FindChild("List").FindChild("Item_01").FindChild("L4Image").FindChild("MapBImage").GetComponent<Image>().sprite = menu.sprMapMark[int.Parse(util.GetMapMarkPNGName(mapBCellCode))];
					break;
			}
			// After a purchase the right and nope buttons are hidden and made unclickable, leaving
			// only the result on the left side.
			goblinShopPanel.transform.FindChild("RightButton").GetComponent<CanvasGroup>().alpha = 0;
			goblinShopPanel.transform.FindChild("RightButton").GetComponent<CanvasGroup>().blocksRaycasts = false;
			goblinShopPanel.transform.FindChild("NopeButton").GetComponent<CanvasGroup>().alpha = 0;
			goblinShopPanel.transform.FindChild("NopeButton").GetComponent<CanvasGroup>().blocksRaycasts = false;

			// The help button and its looping animation exist only after a map-piece purchase.
			// Otherwise any earlier button animation is stopped.
			if (gameInfo.leftItem == InfiniteModeGameInfo.GOBLINSHOPITEM.MapPiece)
			{
				goMPHelpButton.SetActive(true);
				IEMPHelpButtonAnimation = DoMPHelpButtonAnimationCR();
				StartCoroutine(IEMPHelpButtonAnimation);
			}
			else
			{
				goMPHelpButton.SetActive(false);
				if (IEMPHelpButtonAnimation != null) StopCoroutine(IEMPHelpButtonAnimation);
			}

			// Redraws the life, sword and gold display after gold and the counters have changed.
			DrawLifeSwordGold();
			bDoFrameAnimation = true;
		}
		else
		{
			// When gold is short, nothing is deducted or granted and only the popup coroutine
			// runs.
			efManager.PlayEffect(EF.Effect.Select);
			StartCoroutine(CallNotEnoughGoldPopUp());
		}
	}

	/// <summary>
	/// Swaps the help button image between knight sprites 0 and 1 every 0.2 seconds. It never ends
	/// on its own and stops only through StopCoroutine with IEMPHelpButtonAnimation. sprNPCKnight
	/// must hold at least two sprites.
	/// </summary>
	IEnumerator DoMPHelpButtonAnimationCR()
	{
		float timePassed = 0;
		int charIdx = 0;
				
		while(true)
		{
			yield return new WaitForSeconds(0);
			timePassed += Time.deltaTime;

			if (timePassed >= 0.2f)
			{
				timePassed = 0;
				
				goMPHelpButton.transform.FindChild("Image").GetComponent<Image>().sprite = charSprites.sprNPCKnight[charIdx];
				
				// Toggles between 0 and 1, so the animation has two frames.
				charIdx = (charIdx == 1) ? 0 : 1;
			}
		}
	}

	/// <summary>
	/// The new animation enumerator is kept in IEMPHelpPanelAnimation so that the close button can
	/// stop this exact coroutine.
	/// </summary>
	public void OnMPHelpButtonClicked()
	{
		efManager.PlayEffect(EF.Effect.Select);
		goMPHelpPanel.SetActive(true);
		IEMPHelpPanelAnimation = DoMPHelpPanelAnimationCR();
		StartCoroutine(IEMPHelpPanelAnimation);
	}

	/// <summary>
	/// Every 0.2 seconds it swaps the knight and master images on the first help page between
	/// frames 0 and 1, and it loops until stopped.
	/// </summary>
	IEnumerator DoMPHelpPanelAnimationCR()
	{
		float timePassed = 0;
		int charIdx = 0;

		while(true)
		{
			yield return new WaitForSeconds(0);
			timePassed += Time.deltaTime;

			if (timePassed >= 0.2f)
			{
				timePassed = 0;

				goMPHelpPanel.transform.FindChild("HelpScrollSnap").FindChild("List").FindChild("Item_01").FindChild("L1Image").GetComponent<Image>().sprite = charSprites.sprNPCKnight[charIdx];
				goMPHelpPanel.transform.FindChild("HelpScrollSnap").FindChild("List").FindChild("Item_01").FindChild("L5Image1").GetComponent<Image>().sprite = charSprites.sprNPCMaster[charIdx];
				goMPHelpPanel.transform.FindChild("HelpScrollSnap").FindChild("List").FindChild("Item_01").FindChild("L5Image2").GetComponent<Image>().sprite = charSprites.sprNPCKnight[charIdx];

				charIdx = (charIdx == 1) ? 0 : 1;
			}
		}
	}

	/// <summary>
	/// Needs a prior call to OnMPHelpButtonClicked, because it stops the coroutine stored in
	/// IEMPHelpPanelAnimation before hiding the panel.
	/// </summary>
	public void OnMPHelpPanelCloseButtonClicked()
	{
		StopCoroutine(IEMPHelpPanelAnimation);
		goMPHelpPanel.SetActive(false);
		efManager.PlayEffect(EF.Effect.Close);
	}
}
