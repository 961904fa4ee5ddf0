/*
 * Runs a paged dialog box for story and dungeon modes. LoadDialogString fills dialogInfo with rows
 * of speaker name and text in the saved language. ShowStoryDialog or ShowDungeonDialog then
 * displays the row at dialogStep, and OnDialogNextClicked advances the step and shows the next
 * row. When the step passes the last row, the panel hides and the mode's scene gets its closing
 * callback. Initialize, run once from Start, caches scene managers and panel children and picks
 * the mode from whichever scene component GameSceneManager has. The speaker name chooses portrait
 * frames, layout side and flip, and effect rows shake the screen and then advance on their own.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class DialogScript : MonoBehaviour {
	
	/// <summary>
	/// Number of slots in dpNPCSpr; ShowingDialogCR wraps NPCAnimationIndex back to 0 when it
	/// reaches this value.
	/// </summary>
	public static int MAX_CHAR_SPRITE = 4;

	Main mainScene;
	InfiniteModeScene infiniteModeScene;
	StoryModeScene storyModeScene;
	CommonDialog commonDialog;
	
	CanvasGroup dialogPanel;
	Text dpNameText;
	Text dpDialogText;
	Image dpNPCImage;
	Sprite[] dpNPCSpr;
	Image dpArrowImage;
	
	/// <summary>
	/// Row index into dialogInfo; only a Show call at step 0 opens the panel, so resetting it to 0
	/// before showing starts a fresh dialog.
	/// </summary>
	int dialogStep;	
	public int DialogStep{
		get{return dialogStep;}
		set{dialogStep = value;}
	}

	/// <summary>
	/// Column 0 holds the speaker name and column 1 the line of text; GetLength(0) is the row count
	/// that ends the dialog.
	/// </summary>
	public string[,] dialogInfo;
	CharacterSprites charSprites;
	
	//flags to check if dialog is present
	int NPCAnimationIndex;
	/// <summary>
	/// Guards ShowingDialogCR against running twice; HideDialogPanel clears it, which ends that
	/// coroutine's loop.
	/// </summary>
	bool isShowingDialogPanel;
	//flags to check animation time
	float timePassedForDialogPanelAnimation;

	/// <summary>
	/// Shared by DoEarthquakeEffect, which turns the shake on and off, and EarthquakeAnimationCR,
	/// which reads it each frame.
	/// </summary>
	bool bDoEarthquakeAnimation;
	float timePassedForEarthquakeAnimation;
	int earthquakeAnimationStep;
	int earthquakeVibrateCount;
	
	EF efManager;
	bool bInitialized;
	public bool Initialized{
		get{return bInitialized;}
		set{bInitialized = value;}
	}

	enum CURRENT_MODE{
		Main		= 0,
		StoryMode	= 1,
		InfiniteMode= 2,
		Undefined	= 3
	}
	/// <summary>
	/// Stays Undefined if GameSceneManager has none of the three scene components, and then
	/// OnDialogNextClicked only increments the step.
	/// </summary>
	CURRENT_MODE curMode = CURRENT_MODE.Undefined;

	void Start () {
		if(!bInitialized){
			Initialize();
		}
	}
	
	/// <summary>
	/// Finds GameSceneManager, CommonDialogManager, CharacterSpriteManager and DialogManager by
	/// name, so all four must exist in the scene.
	/// </summary>
	void Initialize(){
		//Efmanager
		if(GameObject.Find("EFManager") != null){
			efManager = GameObject.Find("EFManager").GetComponent<EF>();
			DontDestroyOnLoad(efManager);
		}
		else{
			GameObject obj = new GameObject("EFManager");
			efManager = obj.AddComponent<EF>();
			DontDestroyOnLoad(efManager);
		}

		mainScene = GameObject.Find("GameSceneManager").GetComponent<Main>();
		infiniteModeScene = GameObject.Find("GameSceneManager").GetComponent<InfiniteModeScene>();
		storyModeScene = GameObject.Find("GameSceneManager").GetComponent<StoryModeScene>();
		commonDialog = GameObject.Find("CommonDialogManager").GetComponent<CommonDialog>();
		charSprites = GameObject.Find("CharacterSpriteManager").GetComponent<CharacterSprites>();
		
		// Main is checked first, so if several scene components are present the earlier check
		// wins.
		if(mainScene != null){
			curMode = CURRENT_MODE.Main;
		}
		else if(infiniteModeScene != null){
			curMode = CURRENT_MODE.InfiniteMode;
		}
		else if(storyModeScene != null){
			curMode = CURRENT_MODE.StoryMode;
		}
		
		// The dialog panel is the parent of the DialogManager object, and its text and image parts
		// sit under UpperTextPanel.
		dialogPanel = GameObject.Find("DialogManager").transform.parent.GetComponent<CanvasGroup>();
		dpNameText = dialogPanel.transform.FindChild("UpperTextPanel").FindChild("CharNameText").GetComponent<Text>();
		dpDialogText = dialogPanel.transform.FindChild("UpperTextPanel").FindChild("CharDialogText").GetComponent<Text>();
		dpNPCImage = dialogPanel.transform.FindChild("UpperTextPanel").FindChild("CharImage").GetComponent<Image>();
		dpArrowImage = dialogPanel.transform.FindChild("UpperTextPanel").FindChild("ArrowImage").GetComponent<Image>();

		int lang = SecuredPlayerPrefs.GetString("Language", "EN").Equals("KO") ? 1 : SecuredPlayerPrefs.GetString("Language", "EN").Equals("JP") ? 3 : 2;
		Font ft = (lang == 3) ? Resources.Load<Font>("Fonts/J") : Resources.Load<Font>("Fonts/KE");
		dpNameText.font = ft;
		dpDialogText.font = ft;
		// Japanese gets 1.2 line spacing and the other languages 1.05.
		dpDialogText.lineSpacing = lang == 3 ? 1.2f : 1.05f;
		dpNameText.text = string.Empty;
		dpDialogText.text = string.Empty;
		dpNPCImage.sprite = charSprites.sprAlpha;
		
		// Moves the panel off screen so it starts hidden until the first row is shown.
		HideDialogPanel();
		
		// Four frame slots, matching MAX_CHAR_SPRITE; LoadDialogCharImage fills them for each
		// speaker.
		dpNPCSpr = new Sprite[4];
		bInitialized = true;
	}

	public void ShowStoryDialog(){
		// With 3 rows, steps 0 to 2 display and step 3 hides the panel and calls
		// storyModeScene.OnDialogClosed.
		if(dialogStep >= dialogInfo.GetLength(0)){
			HideDialogPanel();
			storyModeScene.OnDialogClosed();
			return;
		}

		//char name
		string charName	= dialogInfo[dialogStep, 0];
		//dialogstring
		string dlgStr	= dialogInfo[dialogStep, 1];

		//npc image
		LoadDialogCharImage(charName);
		// The gatherer is laid out mirrored, with the portrait on the right at x=253 and the texts
		// shifted left; every other speaker has the portrait at x=-253.
		if(charName.Equals("채집꾼 돈") || charName.Equals("DON THE GATHERER") || charName.Equals("採集家のドン")){
			dpNPCImage.transform.localPosition	= new Vector3(253, 0, 15);
			
			dpNameText.transform.localPosition	= new Vector3(-80, 86.5f, 0);
			dpDialogText.transform.localPosition= new Vector3(-78, -32.4f, 0);
			dpArrowImage.transform.localPosition= new Vector3(313, -97, 0);			
		}
		else{
			dpNPCImage.transform.localPosition	= new Vector3(-253, 0, 15);
			
			dpNameText.transform.localPosition	= new Vector3(80, 86.5f, 0);
			dpDialogText.transform.localPosition= new Vector3(78, -32.4f, 0);
			dpArrowImage.transform.localPosition= new Vector3(313, -97, 0);
		}
		//name
		dpNameText.text = charName;
		dpDialogText.text = dlgStr;
		
		//special
		if(charName.Substring(0, 1).Equals("(")){
			dpNameText.text = string.Empty;
			//Earthquake Animation
			if(charName.Equals("(효과)") || charName.Equals("(EFFECT)") || charName.Equals("(効果)")){
				// The shake coroutine advances the dialog by itself after 3 seconds.
				StartCoroutine(DoEarthquakeEffect());
			}
		}
		
		// Only the first row opens the panel; later rows reuse the panel that is already open.
		if(dialogStep == 0){
			ShowDialogPanel();
		}
	}
	
	/// <summary>
	/// Same row display as ShowStoryDialog, but the end callback goes to
	/// infiniteModeScene.OnEventEndingDialogClosed.
	/// </summary>
	public void ShowDungeonDialog(){
		if(dialogStep >= dialogInfo.GetLength(0)){
			HideDialogPanel();
			infiniteModeScene.OnEventEndingDialogClosed();
			return;
		}

		//char name
		string charName	= dialogInfo[dialogStep, 0];
		//dialogstring
		string dlgStr	= dialogInfo[dialogStep, 1];
		
		//npc image
		LoadDialogCharImage(charName);
		if(charName.Equals("채집꾼 돈") || charName.Equals("DON THE GATHERER") || charName.Equals("採集家のドン")){
			dpNPCImage.transform.localPosition	= new Vector3(253, 0, 15);
			
			dpNameText.transform.localPosition	= new Vector3(-80, 86.5f, 0);
			dpDialogText.transform.localPosition= new Vector3(-78, -32.4f, 0);
			dpArrowImage.transform.localPosition= new Vector3(313, -97, 0);			
		}
		else{
			dpNPCImage.transform.localPosition	= new Vector3(-253, 0, 15);
			
			dpNameText.transform.localPosition	= new Vector3(80, 86.5f, 0);
			dpDialogText.transform.localPosition= new Vector3(78, -32.4f, 0);
			dpArrowImage.transform.localPosition= new Vector3(313, -97, 0);
		}
		//name
		dpNameText.text = charName;
		dpDialogText.text = dlgStr;
		
		//special
		if(charName.Substring(0, 1).Equals("(")){
			dpNameText.text = string.Empty;
			//Earthquake Animation
			if(charName.Equals("(효과)") || charName.Equals("(EFFECT)") || charName.Equals("(効果)")){
				StartCoroutine(DoEarthquakeEffect());
			}
		}
		
		if(dialogStep == 0){
			ShowDialogPanel();
		}
	}

	IEnumerator DoEarthquakeEffect(){
		// Hides the "Button" child so the player cannot advance during the shake, then restores it
		// and advances one row after 3 seconds.
		dialogPanel.transform.FindChild("Button").gameObject.SetActive(false);
		
		earthquakeAnimationStep = 0;
		earthquakeVibrateCount = 0;
		timePassedForEarthquakeAnimation = 0;
		bDoEarthquakeAnimation = true;
		StartCoroutine(EarthquakeAnimationCR());
		yield return new WaitForSeconds(3);
		bDoEarthquakeAnimation = false;
		
		dialogPanel.transform.FindChild("Button").gameObject.SetActive(true);
		
		OnDialogNextClicked();
	}
	
	/// <summary>
	/// Checks the flag every frame. Step 0 jitters "Screen" within 1.5 units for at least 1 s, step
	/// 1 holds for at least 0.5 s, step 2 jitters within 5.5 units for at least 1 s, and step 3
	/// puts it back at the origin.
	/// </summary>
	IEnumerator EarthquakeAnimationCR(){
		while(bDoEarthquakeAnimation){
			yield return new WaitForSeconds(0);
			
			timePassedForEarthquakeAnimation += Time.deltaTime;
			// The timer resets only when the step changes, so once 0.02 s has passed the step
			// logic runs on every following frame of that step.
			if(timePassedForEarthquakeAnimation >= 0.02f){
				if(earthquakeAnimationStep == 0){
					earthquakeVibrateCount++;
					if(earthquakeVibrateCount % 2 == 0){
						GameObject.Find("Screen").transform.localPosition = 
							new Vector3(Random.Range(-1.5f, 0f), Random.Range(-1.5f, 0f));
					}
					else{
						GameObject.Find("Screen").transform.localPosition = 
							new Vector3(Random.Range(1.5f, 0f), Random.Range(1.5f, 0f));
					}
					// Both the count and the time must be met; at 60 fps the count passes 10 long
					// before 1 s, so time decides.
					if(earthquakeVibrateCount > 10 && timePassedForEarthquakeAnimation >= 1f){
						earthquakeAnimationStep += 1;
						earthquakeVibrateCount = 0;
						timePassedForEarthquakeAnimation = 0;
					}
				}			
				else if(earthquakeAnimationStep == 1){
					earthquakeVibrateCount++;
					if(earthquakeVibrateCount > 10 && timePassedForEarthquakeAnimation >= 0.5f){
						earthquakeAnimationStep += 1;
						earthquakeVibrateCount = 0;
						timePassedForEarthquakeAnimation = 0;
					}
				}
				else if(earthquakeAnimationStep == 2){
					earthquakeVibrateCount++;
					if(earthquakeVibrateCount % 2 == 0){
						GameObject.Find("Screen").transform.localPosition = 
							new Vector3(Random.Range(-5.5f, 0f), Random.Range(-5.5f, 0f));
					}
					else{
						GameObject.Find("Screen").transform.localPosition = 
							new Vector3(Random.Range(5.5f, 0f), Random.Range(5.5f, 0f));
					}
					if(earthquakeVibrateCount > 10 && timePassedForEarthquakeAnimation >= 1f){
						earthquakeAnimationStep += 1;
						earthquakeVibrateCount = 0;
						timePassedForEarthquakeAnimation = 0;
					}
				}
				else if(earthquakeAnimationStep == 3){
					GameObject.Find("Screen").transform.localPosition = Vector3.zero;
				}
			}
		}
	}

	/// <summary>
	/// Matches the speaker in Korean, English or Japanese and copies that character's frames into
	/// dpNPCSpr; an unmatched name leaves the previous frames in place.
	/// </summary>
	void LoadDialogCharImage(string charName){
		switch(charName){
		case "주교 램지":
		case "CARDINAL RAMSEY":
		case "司教ラムジー":
			dpNPCSpr[0] = charSprites.sprNPCPriest[0];
			dpNPCSpr[1] = charSprites.sprNPCPriest[1];
			break;
		case "채집꾼 돈":
		case "DON THE GATHERER":
		case "採集家のドン":
			dpNPCSpr[0] = charSprites.sprHero[0];
			dpNPCSpr[1] = charSprites.sprHero[1];
			dpNPCSpr[2] = charSprites.sprHero[2];
			dpNPCSpr[3] = charSprites.sprHero[3];
			break;
		case "사과":
		case "APPLE":
		case "リンゴ":
			dpNPCSpr[0] = charSprites.sprNPCApple[0];
			dpNPCSpr[1] = charSprites.sprNPCApple[1];
			break;
		case "기사 스티브":
		case "SIR STEVE":
		case "記事スティーブ":
			dpNPCSpr[0] = charSprites.sprNPCKnight[0];
			dpNPCSpr[1] = charSprites.sprNPCKnight[1];
			break;
		case "마스터 마이클":
		case "MASTER MICHAEL":
		case "マスターマイケル":
			dpNPCSpr[0] = charSprites.sprNPCMaster[0];
			dpNPCSpr[1] = charSprites.sprNPCMaster[1];
			break;
		case "고블린":
		case "GOBLIN":
		case "ゴブリン":
			dpNPCSpr[0] = charSprites.sprNPCGoblin[0];
			dpNPCSpr[1] = charSprites.sprNPCGoblin[1];
			break;
		case "공주 메리":
		case "PRINCESS MARY":
		case "プリンセスメリー":
			dpNPCSpr[0] = charSprites.sprNPCPrincess[0];
			dpNPCSpr[1] = charSprites.sprNPCPrincess[1];
			break;
		case "디먼":
		case "DEMON":
		case "デーモン":
			dpNPCSpr[0] = charSprites.sprNPCDemon[0];
			dpNPCSpr[1] = charSprites.sprNPCDemon[1];
			break;
		case "소녀":
		case "GIRL":
		case "少女":
			dpNPCSpr[0] = charSprites.sprNPCGirl[0];
			dpNPCSpr[1] = charSprites.sprNPCGirl[1];
			break;
		case "소녀의 시신":
		case "GIRL CORPSE":
		case "少女の遺体":
			dpNPCSpr[0] = charSprites.sprNPCGirlDead[0];
			// Both slots get frame 0, so this portrait does not animate.
			dpNPCSpr[1] = charSprites.sprNPCGirlDead[0];
			break;
		case "?":
		case "(시스템)":
		case "(SYSTEM)":
		case "（システム）":
		case "(효과)":
		case "(EFFECT)":
		case "(効果)":
			dpNPCSpr[0] = charSprites.sprAlpha;
			dpNPCSpr[1] = charSprites.sprAlpha;
			break;
		case "고불러":
		case "GOBBLER":
		case "ゴブリナ":
			dpNPCSpr[0] = charSprites.sprNPCGobler[0];
			dpNPCSpr[1] = charSprites.sprNPCGobler[1];
			break;
		case "수염없는 마스터 마이클":
		case "BEARDLESS MASTER MICHAEL":
		case "ひげのないマスターマイケル":
			dpNPCSpr[0] = charSprites.sprNPCMasterNo[0];
			dpNPCSpr[1] = charSprites.sprNPCMasterNo[1];
			break;
		case "수염없는 사과":
		case "BEARDLESS APPLE":
		case "ひげのないリンゴ":
			dpNPCSpr[0] = charSprites.sprNPCAppleNo[0];
			dpNPCSpr[1] = charSprites.sprNPCAppleNo[1];
			break;
		case "에코":
		case "ECO":
		case "エコ":
			dpNPCSpr[0] = charSprites.sprNPCEco[0];
			dpNPCSpr[1] = charSprites.sprNPCEco[1];
			break;
		case "크리쳐":
		case "CREATURE":
		case "クリーチャー":
			dpNPCSpr[0] = charSprites.sprNPCCreature[0];
			dpNPCSpr[1] = charSprites.sprNPCCreature[1];
			break;
		default:break;
		}

		// Only the gatherer has four distinct frames; other speakers copy their two frames into
		// slots 2 and 3, so the cycle runs 0,1,0,1.
		if(!charName.Equals("채집꾼 돈") && !charName.Equals("DON THE GATHERER") && !charName.Equals("採集家のドン")){
			dpNPCSpr[2] = dpNPCSpr[0];
			dpNPCSpr[3] = dpNPCSpr[1];
		}

		// Goblin and gobbler portraits are turned 180 degrees about Y to face the other way; all
		// others are reset to no rotation.
		if(charName.Equals("고블린") || charName.Equals("고불러") || charName.Equals("GOBLIN") || charName.Equals("GOBBLER") || 
		   charName.Equals("ゴブリン") || charName.Equals("ゴブリナ")){
			dpNPCImage.transform.localEulerAngles = new Vector3(0, 180, 0);
		}
		else{
			dpNPCImage.transform.localEulerAngles = new Vector3(0, 0, 0);
		}
		// Shows the frame at the current animation index right away instead of waiting for the
		// next 0.2 s tick.
		dpNPCImage.sprite = dpNPCSpr[NPCAnimationIndex];
	}
	
	public void OnDialogNextClicked(){
		dialogStep++;
		if(curMode == CURRENT_MODE.StoryMode){
			ShowStoryDialog();
		}
		else if(curMode == CURRENT_MODE.InfiniteMode){
			ShowDungeonDialog();
		}
	}
	
	/// <summary>
	/// Moves the panel to the origin, fades it in over 0.5 and starts the arrow flicker; the frame
	/// cycle starts only if it is not already running.
	/// </summary>
	public void ShowDialogPanel(){
		dialogPanel.transform.localPosition = Vector3.zero;
		dialogPanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(0.5f);
		dpArrowImage.GetComponent<Flicker>().RunFlickerScript();
		
		if(!isShowingDialogPanel){
			StartCoroutine(ShowingDialogCR());
		}
	}
	
	IEnumerator ShowingDialogCR(){
		isShowingDialogPanel = true;
		timePassedForDialogPanelAnimation = 0;
		while(isShowingDialogPanel){
			yield return new WaitForSeconds(0);
			
			timePassedForDialogPanelAnimation += Time.deltaTime;
			// Every 0.2 s the frame index steps 0→1→2→3→0.
			if(timePassedForDialogPanelAnimation >= 0.2f){
				timePassedForDialogPanelAnimation = 0;
				//change char animation if time passed
				NPCAnimationIndex++;
				if(NPCAnimationIndex >= MAX_CHAR_SPRITE){
					NPCAnimationIndex = 0;
				}
				dpNPCImage.sprite = dpNPCSpr[NPCAnimationIndex];
			}
		}
	}
	
	public void HideDialogPanel(){
		isShowingDialogPanel = false;
		// Hides the panel by moving it to y=-1280 rather than deactivating it, so its coroutines
		// and components stay alive.
		dialogPanel.transform.localPosition = new Vector3(0, -1280, 0);
		dpArrowImage.GetComponent<Flicker>().StopFlickerScript();
	}

	/// <summary>
	/// Story-mode overload keyed by the two ints; language mapping is KO to 1, JP to 3, else 2
	/// (EN). It does not reset dialogStep.
	/// </summary>
	public void LoadDialogString(int ch, int lv){
		int lang = SecuredPlayerPrefs.GetString("Language", "EN").Equals("KO") ? 1 : SecuredPlayerPrefs.GetString("Language", "EN").Equals("JP") ? 3 : 2;
		if(lang == 1){
			dialogInfo = commonDialog.GetStoryModeDialogStringKO(ch, lv);
		}
		else if(lang == 2){
			dialogInfo = commonDialog.GetStoryModeDialogStringEN(ch, lv);
		}
		else if(lang == 3){
			dialogInfo = commonDialog.GetStoryModeDialogStringJP(ch, lv);
		}
	}
	
	/// <summary>
	/// Dungeon-mode overload keyed by unlockedEpisodeCount, with the same language choice as the
	/// story overload.
	/// </summary>
	public void LoadDialogString(int unlockedEpisodeCount){
		int lang = SecuredPlayerPrefs.GetString("Language", "EN").Equals("KO") ? 1 : SecuredPlayerPrefs.GetString("Language", "EN").Equals("JP") ? 3 : 2;
		if(lang == 1){
			dialogInfo = commonDialog.GetDungeonModeDialogStringKO(unlockedEpisodeCount);
		}
		else if(lang == 2){
			dialogInfo = commonDialog.GetDungeonModeDialogStringEN(unlockedEpisodeCount);
		}
		else if(lang == 3){
			dialogInfo = commonDialog.GetDungeonModeDialogStringJP(unlockedEpisodeCount);
		}
	}
}
