/*
 * Shows a one-button message popup and, when OK is pressed, tells one scene object that it closed,
 * then destroys the popup panel. Start runs InitializeCR once. That coroutine finds or creates the
 * "EFManager" object, marks the popup initialized and fades the panel in. Callers fill the texts
 * through the setters and pick the receiver with SetCaller before the player presses OK. If
 * SetCaller is never called, the caller stays Undefined and the notice goes to GameSceneManager.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CommonPopUpScript : MonoBehaviour {

	/// <summary>
	/// Each value chooses an object name and a message name in OnOKButtonClicked; PurchsaeSuccess
	/// and PurchsaeFail share one handler.
	/// </summary>
	public enum POPUPCALLER{
		Main_ModeLocked		= 0,
		MiniMap_RoomNotOpened = 1,
		Story_ModeUnLocked		= 2,
		Shop_NotEnoughGold		= 3,
		GoblerShop_NotEnoughGold= 4,
		PurchsaeSuccess			= 5,
		PurchsaeFail			= 6,
		Undefined				= 7,
		BetaTestingExpired		= 8
	}
	POPUPCALLER caller	= POPUPCALLER.Undefined;
	public CanvasGroup cgCommonPopUpPanel;
	public Text txtPopUpMessage;
	public Text txtOKButton;
	EF efManager;
	/// <summary>
	/// Set at the end of InitializeCR, so Start skips setup once it has run.
	/// </summary>
	bool bInitialized;
	public bool Initialized{
		get{return bInitialized;}
	}

	void Start () {
		if(!bInitialized){
			StartCoroutine(InitializeCR());
		}
	}
	
	IEnumerator InitializeCR(){
		// Reuses an existing "EFManager" object so popups do not create duplicates, and
		// DontDestroyOnLoad keeps it across scene loads.
		if(GameObject.Find("EFManager") != null){
			efManager = GameObject.Find("EFManager").GetComponent<EF>();
			DontDestroyOnLoad(efManager);
		}
		else{
			GameObject obj = new GameObject("EFManager");
			efManager = obj.AddComponent<EF>();
			DontDestroyOnLoad(efManager);
		}
		bInitialized = true;
		// The panel must carry a CanvasFadeIn component, and the fade lasts 0.3.
		cgCommonPopUpPanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(0.3f);
		yield return null;
	}

	public void SetCaller(POPUPCALLER cl){
		caller = cl;
	}	

	public void SetPopUpMessageText(string txt, TextAnchor ta = TextAnchor.MiddleCenter){
		// KO maps to 1, JP to 3, and anything else, including EN or an unknown code, maps to 2;
		// for example "FR" gives 2 and so uses the KE font.
		int lang = SecuredPlayerPrefs.GetString("Language", "EN").Equals("KO") ? 1 : SecuredPlayerPrefs.GetString("Language", "EN").Equals("JP") ? 3 : 2;
		Font ft = (lang == 3) ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");
		txtPopUpMessage.font = ft;
		txtPopUpMessage.text = txt;
		txtPopUpMessage.alignment = ta;
		// Japanese text gets wider spacing (1.3) than the other languages (1.1).
		txtPopUpMessage.lineSpacing = lang == 3 ? 1.3f : 1.1f;
	}
	
	public void SetOKButtonText(string txt){
		int lang = SecuredPlayerPrefs.GetString("Language", "EN").Equals("KO") ? 1 : SecuredPlayerPrefs.GetString("Language", "EN").Equals("JP") ? 3 : 2;
		Font ft = (lang == 3) ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");
		txtOKButton.font = ft;
		txtOKButton.text = txt;
	}
	
	/// <summary>
	/// Reapplies only the language-based spacing and leaves the message's font and text as they
	/// are.
	/// </summary>
	public void SetLineSpacingAsLanguage(){
		int lang = SecuredPlayerPrefs.GetString("Language", "EN").Equals("KO") ? 1 : SecuredPlayerPrefs.GetString("Language", "EN").Equals("JP") ? 3 : 2;
		if(lang == 3){
			txtPopUpMessage.lineSpacing = 1.3f;
		}
		else{
			txtPopUpMessage.lineSpacing = 1.1f;
		}
	}
	
	public void OnOKButtonClicked(){
		efManager.PlayEffect(EF.Effect.Close);
		// Each case looks up its receiver by object name at click time, so that object must exist
		// in the current scene.
		switch(caller){
		case POPUPCALLER.Story_ModeUnLocked:
			GameObject.Find("GameSceneManager").SendMessage("OnModeUnlockPopUpClosed");
			break;
		case POPUPCALLER.Main_ModeLocked:
			GameObject.Find("GameSceneManager").SendMessage("OnModeLockedPopUpClosed");
			break;
		case POPUPCALLER.Shop_NotEnoughGold:
			GameObject.Find("ShopManager").SendMessage("OnNotEnoughGoldPopUpClosed");
			break;
		case POPUPCALLER.GoblerShop_NotEnoughGold:
			GameObject.Find("GameSceneManager").SendMessage("OnNotEnoughGoldPopUpClosed");
			break;
		case POPUPCALLER.MiniMap_RoomNotOpened:
			GameObject.Find("MenuManager").SendMessage("OnRoomNotOpenedClosed");
			break;
		case POPUPCALLER.PurchsaeSuccess:
		case POPUPCALLER.PurchsaeFail:
			GameObject.Find("ShopManager").SendMessage("OnPurchaseResultPopUpClosed");
			break;
		case POPUPCALLER.BetaTestingExpired:
			GameObject.Find("GameSceneManager").SendMessage("OnTestingExpiredPopUpClosed");
			break;
		case POPUPCALLER.Undefined:
			GameObject.Find("GameSceneManager").SendMessage("OnUndefinedCommonPopUpClosed");
			break;			
		default:break;
		}	
		// SendMessage runs the receiver before it returns, so the receiver has already been called
		// when the panel is destroyed.
		Destroy(cgCommonPopUpPanel.gameObject);
	}
}
