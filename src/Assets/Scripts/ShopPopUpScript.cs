using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ShopPopUpScript : MonoBehaviour
{
	/// <summary>
	/// These are item ids. They index the three arrays below, whose slot 0 is a placeholder.
	/// </summary>
	public static class buyKind
	{
		public const int Scroll = 1;
		public const int HairBand = 2;
		public const int Portal = 3;
		public const int GoldPack1 = 4;
		public const int GoldPack2 = 5;
	}

	public static int SCROLL_PRICE = 300;
	public static int PORTAL_PRICE = 500;
	public static int GOLDPACK1_GOLD = 1000;
	public static int GOLDPACK2_GOLD = 5000;

	static string[] itemObjectNames = { string.Empty, "ScrollItem", "HairBandItem", "PortalItem", "GoldPack1Item", "GoldPack2Item" };
	static string[] itemNameKeys = { string.Empty, "SHOP_ITEM_SCROLL", "SHOP_ITEM_HAIRBAND", "SHOP_ITEM_PORTAL", "SHOP_ITEM_GOLDPACK1", "SHOP_ITEM_GOLDPACK2" };
	/// <summary>
	/// Static initializers run in text order, so the gold prices are already set here. The price
	/// text is fixed at load and does not follow later changes to them.
	/// </summary>
	static string[] itemPrices = { string.Empty, SCROLL_PRICE.ToString(), "$1.99", PORTAL_PRICE.ToString(), "$0.99", "$3.99" };

	private LocalizedString localString;
	private EF efManager;
	private Utility util;
	private IAPurchaser iapPurchaser;
	private Transform shopPanel;
	private bool bInitialized;

	void Start()
	{
		if (!bInitialized)
			Initialize();
	}

	/// <summary>
	/// Reuses the effect and string managers if the scene has them, or else creates ones that
	/// outlive scene loads. UtilManager and IAPManager must already exist, and the parent panel
	/// needs a CanvasFadeIn.
	/// </summary>
	void Initialize()
	{
		if (GameObject.Find("EFManager") != null) {
			efManager = GameObject.Find("EFManager").GetComponent<EF>();
		} else {
			GameObject go = new GameObject("EFManager");
			efManager = go.AddComponent<EF>();
			DontDestroyOnLoad(efManager);
		}

		if (GameObject.Find("LocalizedStringManager") != null) {
			localString = GameObject.Find("LocalizedStringManager").GetComponent<LocalizedString>();
		} else {
			GameObject go = new GameObject("LocalizedStringManager");
			localString = go.AddComponent<LocalizedString>();
			DontDestroyOnLoad(localString);
		}

		util = GameObject.Find("UtilManager").GetComponent<Utility>();
		iapPurchaser = GameObject.Find("IAPManager").GetComponent<IAPurchaser>();
		shopPanel = transform.parent;
		shopPanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(0.5f);

		UpdateShopTexts();
		bInitialized = true;
	}

	void UpdateShopTexts()
	{
		Font ft = localString.GetLangCode() == LocalizedString.LANG.JP ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");
		shopPanel.FindChild("TitleText").GetComponent<Text>().font = ft;
		shopPanel.FindChild("TitleText").GetComponent<Text>().text = localString.GetLocalizedStringInShopPopUp("SHOP_TITLE");
		shopPanel.FindChild("GoldText").GetComponent<Text>().text = util.GetGold().ToString();

		// Every item panel needs NameText and PriceText children. Only scroll and portal show a
		// held count.
		for (int item = buyKind.Scroll; item <= buyKind.GoldPack2; item++) {
			Transform itemPanel = shopPanel.FindChild(itemObjectNames[item]);
			itemPanel.FindChild("NameText").GetComponent<Text>().font = ft;
			itemPanel.FindChild("NameText").GetComponent<Text>().text = localString.GetLocalizedStringInShopPopUp(itemNameKeys[item]);
			itemPanel.FindChild("PriceText").GetComponent<Text>().text = itemPrices[item];
		}
		shopPanel.FindChild(itemObjectNames[buyKind.Scroll]).FindChild("CountText").GetComponent<Text>().text =
			SecuredPlayerPrefs.GetInt("ScrollCount", 0).ToString() + localString.GetLocalizedStringInShopPopUp("SHOP_ITEM_CURRENTHAVE_POSTFIX");
		shopPanel.FindChild(itemObjectNames[buyKind.Portal]).FindChild("CountText").GetComponent<Text>().text =
			SecuredPlayerPrefs.GetInt("PortalCount", 0).ToString() + localString.GetLocalizedStringInShopPopUp("SHOP_ITEM_CURRENTHAVE_POSTFIX");
	}

	public void DoShineAnimation(int item)
	{
		shopPanel.FindChild(itemObjectNames[item]).FindChild("ShineImage").GetComponent<Flicker>().RunFlickerScript();
	}

	public void OnBuyButtonClicked(int item)
	{
		efManager.PlayEffect(EF.Effect.Select);

		// Gold items are paid for here. The rest go through the purchaser, whose callbacks grant
		// them. An unknown id only plays the sound.
		switch (item) {
		case buyKind.Scroll:
			BuyWithGold(SCROLL_PRICE, "ScrollCount", "OnShopPopUpBuyScrollSuccess");
			break;
		case buyKind.Portal:
			BuyWithGold(PORTAL_PRICE, "PortalCount", "OnShopPopUpBuyPortalSuccess");
			break;
		case buyKind.HairBand:
			iapPurchaser.BuyProductID(IAPurchaser.PRODUCT_HAIRBAND, OnHairBandPurchased, OnPurchaseFailed);
			break;
		case buyKind.GoldPack1:
			iapPurchaser.BuyProductID(IAPurchaser.PRODUCT_GOLDPACK1, () => OnGoldPackPurchased(GOLDPACK1_GOLD, "OnShopPopUpBuyGoldPack1Success"), OnPurchaseFailed);
			break;
		case buyKind.GoldPack2:
			iapPurchaser.BuyProductID(IAPurchaser.PRODUCT_GOLDPACK2, () => OnGoldPackPurchased(GOLDPACK2_GOLD, "OnShopPopUpBuyGoldPack2Success"), OnPurchaseFailed);
			break;
		}
	}

	void BuyWithGold(int price, string countKey, string successMessage)
	{
		// With too little gold, only a popup opens; nothing is spent or stored.
		if (util.GetGold() < price) {
			StartCoroutine(CallCommonPopUp(CommonPopUpScript.POPUPCALLER.Shop_NotEnoughGold, localString.GetLocalizedStringInShopPopUp("SHOP_NOT_ENOUGH_GOLD")));
			return;
		}

		util.SetGold(util.GetGold() - price);
		SecuredPlayerPrefs.SetInt(countKey, SecuredPlayerPrefs.GetInt(countKey, 0) + 1);
		SecuredPlayerPrefs.Save();
		OnPurchased(successMessage);
	}

	void OnHairBandPurchased()
	{
		// This is a flag, not a count, so buying again leaves it at 1.
		SecuredPlayerPrefs.SetInt("BetaHairBandPurchased", 1);
		SecuredPlayerPrefs.Save();
		OnPurchased("OnShopPopUpBuyHairBandSuccess");
	}

	void OnGoldPackPurchased(int gold, string successMessage)
	{
		util.SetGold(util.GetGold() + gold);
		OnPurchased(successMessage);
	}

	void OnPurchased(string successMessage)
	{
		efManager.PlayEffect(EF.Effect.GetItem2);
		// The texts are refreshed before the scene and popups are told, and then the result popup
		// opens.
		UpdateShopTexts();
		SendToGameSceneAndPopUps(successMessage);
		StartCoroutine(CallCommonPopUp(CommonPopUpScript.POPUPCALLER.PurchsaeSuccess, localString.GetLocalizedStringInShopPopUp("SHOP_PURCHASE_SUCCESS")));
	}

	void OnPurchaseFailed()
	{
		StartCoroutine(CallCommonPopUp(CommonPopUpScript.POPUPCALLER.PurchsaeFail, localString.GetLocalizedStringInShopPopUp("SHOP_PURCHASE_FAIL")));
	}

	IEnumerator CallCommonPopUp(CommonPopUpScript.POPUPCALLER caller, string message)
	{
		// Only one common popup is shown at a time. A message that finds one already open is
		// dropped.
		if (GameObject.Find("CommonPopUpPanel") != null)
			yield break;

		GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/CommonPopUpPanel").gameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
		yield return new WaitForEndOfFrame();

		// Parenting waits until the end of the frame. Passing false keeps the prefab's local
		// layout under the Canvas.
		go.transform.SetParent(GameObject.Find("Canvas").transform, false);
		// This name is what the check at the top looks for.
		go.name = "CommonPopUpPanel";
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetCaller(caller);
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetPopUpMessageText(message, TextAnchor.MiddleCenter);
		go.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().SetOKButtonText(localString.GetLocalizedStringInCommon("COMMON_OK"));
	}

	public void OnNotEnoughGoldPopUpClosed()
	{
		UpdateShopTexts();
	}

	public void OnPurchaseResultPopUpClosed()
	{
		UpdateShopTexts();
	}

	public void OnPopUpCloseButtonClicked()
	{
		efManager.PlayEffect(EF.Effect.Close);
		// Listeners hear of the close before the whole shop panel is destroyed, and this script
		// goes with it.
		SendToGameSceneAndPopUps("OnShopPopUpClosed");
		Destroy(shopPanel.gameObject);
	}

	// the scene and the popups that are open hear of the shop's results (a popup, of those it listens for)
	void SendToGameSceneAndPopUps(string message)
	{
		// GameSceneManager must exist and handle the message. The others are optional and may
		// ignore it.
		GameObject.Find("GameSceneManager").SendMessage(message);
		foreach (string manager in new string[] { "RevivalManager", "PortalManager", "MenuManager" }) {
			if (GameObject.Find(manager) != null)
				GameObject.Find(manager).SendMessage(message, SendMessageOptions.DontRequireReceiver);
		}
	}
}
