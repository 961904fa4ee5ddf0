/*
 * Handles what follows a hero move in infinite mode for monster B, and the goblin shop's buttons.
 * MoveMonsterB steps each live monster B one cell toward gameInfo.charPos through
 * MonsterBStep.Toward, with CanMonsterBMoveTo as the test. It writes the new cell into gameInfo at
 * once and animates the monster in a coroutine whose isMonsterBMoving flag
 * IsAllMonsterBMovingFinished reads. A monster that reaches the hero goes to
 * ProcessMonsterHitsHero, which keeps sword and life counts in SecuredPlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public partial class InfiniteModeScene : MonoBehaviour
{
	/// <summary>
	/// Only stones block monster C: a cell not starting with "B" is open, and "B&lt;n&gt;" counts
	/// only from phase n, e.g. at phase 2 "B3" is open while "B2" or plain "B" block; only one
	/// digit after B is read, and no bounds check is made.
	/// </summary>
	bool CanMonsterCMoveTo(int y, int x)
	{
		string room = gameInfo.mapInfo[y, x];
		if (room.Substring(0, 1).Equals("B")) {
			if (room.Length > 1 && int.Parse(room.Substring(1, 1)) > gameInfo.phase)
				return true;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Monster B may enter only an exact "." cell inside the current play bounds that is not the
	/// start cell and not held by a live monster A or B, so stones, holes and items all stop it.
	/// </summary>
	bool CanMonsterBMoveTo(int y, int x)
	{
		if (y < gameInfo.mapTopIdx || y > gameInfo.mapBottomIdx || x < gameInfo.mapLeftIdx || x > gameInfo.mapRightIdx)
			return false;
		if (!gameInfo.mapInfo[y, x].Equals(".") || (y == gameInfo.startPos.Y && x == gameInfo.startPos.X))
			return false;
		for (int i = 0; i < gameInfo.monsterBArrY.Count; i++)
			if (gameInfo.monsterBStatus[i] == InfiniteModeGameInfo.MONSTERSTATUS.Alive && gameInfo.monsterBArrY[i] == y && gameInfo.monsterBArrX[i] == x)
				return false;
		for (int i = 0; i < gameInfo.monsterAArrY.Count; i++)
			if (gameInfo.monsterAStatus[i] == InfiniteModeGameInfo.MONSTERSTATUS.Alive && gameInfo.monsterAArrY[i] == y && gameInfo.monsterAArrX[i] == x)
				return false;
		return true;
	}

	/// <summary>
	/// Until IsMonsterArrFinished is set this reports finished without reading any flag.
	/// </summary>
	bool IsAllMonsterBMovingFinished()
	{
		if (gameInfo.IsMonsterArrFinished)
			for (int i = 0; i < gameInfo.monsterBCount; i++)
				if (isMonsterBMoving[i])
					return false;
		return true;
	}

	bool IsAllMonsterCMovingFinished()
	{
		if (gameInfo.IsMonsterArrFinished)
			for (int i = 0; i < gameInfo.monsterCCount; i++)
				if (isMonsterCMoving[i])
					return false;
		return true;
	}

	/// <summary>
	/// Right after a revival the monster is removed and the move goes on at no cost. Otherwise a
	/// sword is spent first, then a life while more than one is left; on the last life the count is
	/// set to 0, the saved room becomes "A1" and the game-over animation runs. E.g. 0 swords and 2
	/// lives leave 1 life; 0 and 1 end the game.
	/// </summary>
	void ProcessMonsterHitsHero(DIRECTION dir, GameOverScript.CAUSEOFDEATH cod = GameOverScript.CAUSEOFDEATH.Undefnied)
	{
		if (bJustRevivedBefore) {
			efManager.PlayEffect(EF.Effect.MonsterAttack);
			RemoveMonster(cod);
			ContinueMove(dir);
			SetStopDetectGesture(false);
			return;
		}

		int swordCount = SecuredPlayerPrefs.GetInt("InfiniteSwordCount", 0);
		int lifeCount = SecuredPlayerPrefs.GetInt("InfiniteLifeCount", 0);
		if (swordCount > 0) {
			SecuredPlayerPrefs.SetInt("InfiniteSwordCount", swordCount - 1);
			SecuredPlayerPrefs.Save();
			DrawLifeSwordGold();
			DoMonsterKillAnimation(dir, cod);
		} else if (lifeCount > 1) {
			efManager.PlayEffect(EF.Effect.MonsterAttack);
			SecuredPlayerPrefs.SetInt("InfiniteLifeCount", lifeCount - 1);
			SecuredPlayerPrefs.Save();
			DrawLifeSwordGold();
			DoHitByMonsterAnimation(dir, cod);
		} else {
			SecuredPlayerPrefs.SetInt("InfiniteLifeCount", 0);
			SecuredPlayerPrefs.SetString("InfiniteRoomName", "A1");
			SecuredPlayerPrefs.Save();
			DrawLifeSwordGold();
			DoGameOverAnimation(cod);
		}
	}

	/// <summary>
	/// Each new cell is written to gameInfo before its animation, so a later monster B in the same
	/// loop finds that cell taken through CanMonsterBMoveTo.
	/// </summary>
	void MoveMonsterB(DIRECTION dir)
	{
		isMoving = false;

		for (int i = 0; i < gameInfo.monsterBArrY.Count; i++) {
			if (gameInfo.monsterBStatus[i] != InfiniteModeGameInfo.MONSTERSTATUS.Alive)
				continue;

			POSITION from;
			from.Y = gameInfo.monsterBArrY[i];
			from.X = gameInfo.monsterBArrX[i];
			POSITION to = MonsterBStep.Toward(from, gameInfo.charPos, CanMonsterBMoveTo);
			if (to.Y == from.Y && to.X == from.X)
				continue;

			gameInfo.monsterBArrY[i] = to.Y;
			gameInfo.monsterBArrX[i] = to.X;
			isMonsterBMoving[i] = true;
			StartCoroutine(MoveMonsterBSmoothlyCR(i, from, to));

			if (to.Y == gameInfo.charPos.Y && to.X == gameInfo.charPos.X)
				ProcessMonsterHitsHero(DIRECTION.Undefined, GameOverScript.CAUSEOFDEATH.MonsterB);
		}
	}

	/// <summary>
	/// Shows smoothnessValue - 1 in-between points, each for 0.1 / smoothnessValue seconds, then
	/// snaps to the target; e.g. 3 gives 1/3 and 2/3 of the way. The moving flag is cleared only
	/// after the lower mask is placed on the cell below, raised 26 units.
	/// </summary>
	IEnumerator MoveMonsterBSmoothlyCR(int i, POSITION from, POSITION to)
	{
		Vector3 fromV3 = GetPositionByGameMapIndex(from.Y, from.X);
		Vector3 toV3 = GetPositionByGameMapIndex(to.Y, to.X);
		for (int step = 1; step < smoothnessValue; step++) {
			monsterBImages[i].transform.localPosition = fromV3 + new Vector3((toV3.x - fromV3.x) * step / smoothnessValue, (toV3.y - fromV3.y) * step / smoothnessValue);
			yield return new WaitForSeconds(0.1f / smoothnessValue);
		}
		monsterBImages[i].transform.localPosition = toV3;
		monsterBLowerMaskImageParent[i].transform.localPosition = GetPositionByGameMapIndex(to.Y + 1, to.X) + new Vector3(0f, 26f, 0f);
		isMonsterBMoving[i] = false;
	}

	public void GoblinShopRightButtonClicked()
	{
		// the right pocket's item is bought the way the left one is, then shown where the right pocket is;
		// the left pocket keeps its own item
		bool bCanBuy = int.Parse(gameInfo.goblinShopItemPrice) <= util.GetGold();
		InfiniteModeGameInfo.GOBLINSHOPITEM leftItem = gameInfo.leftItem;
		gameInfo.leftItem = gameInfo.rightItem;
		GoblinShopLeftButtonClicked();
		gameInfo.leftItem = leftItem;
		if (!bCanBuy)
			return;

		Transform leftButton = goblinShopPanel.transform.FindChild("LeftButton");
		Transform rightButton = goblinShopPanel.transform.FindChild("RightButton");
		afterChooseButtonCG.transform.localPosition = rightButton.localPosition;
		afterChooseButtonMapPieceCG.transform.localPosition = rightButton.localPosition;
		rightButton.GetComponent<CanvasGroup>().alpha = 1;
		rightButton.GetComponent<CanvasGroup>().blocksRaycasts = true;
		leftButton.GetComponent<CanvasGroup>().alpha = 0;
		leftButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
	}

	public void GoblinShopCloseButtonClicked(bool bNothingBought)
	{
		efManager.PlayEffect(bNothingBought ? EF.Effect.Close : EF.Effect.Select);
		HideGoblinShopPanel();
		isMoving = false;
		nextMove = DIRECTION.Undefined;
		DrawLifeSwordGold();
	}

	IEnumerator CallNotEnoughGoldPopUp()
	{
		// Stops while a panel named CommonPopUpPanel exists; the new panel gets that name after
		// the end-of-frame wait, so later calls find it.
		if (GameObject.Find("CommonPopUpPanel") != null)
			yield break;

		GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/CommonPopUpPanel").gameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
		yield return new WaitForEndOfFrame();

		go.transform.SetParent(GameObject.Find("Canvas").transform, false);
		go.name = "CommonPopUpPanel";
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetCaller(CommonPopUpScript.POPUPCALLER.GoblerShop_NotEnoughGold);
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetPopUpMessageText(localString.GetLocalizedStringInShopPopUp("SHOP_NOT_ENOUGH_GOLD"), TextAnchor.MiddleCenter);
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetOKButtonText(localString.GetLocalizedStringInCommon("COMMON_OK"));
	}

	public void OnNotEnoughGoldPopUpClosed()
	{
		txtGoldBoxCurrentHave.text = util.GetGold().ToString();
	}
}
